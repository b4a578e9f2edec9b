/*
 * Supplies a fixed two-entry sample property bag without any ProjectItem, so designer views bound
 * to the item's property tree have data to show.
 */
using dorsato.root;
using dorsato.ToolBox;

namespace iBuildNavigator
  { 
  public class iProjectItemDesignTime : iProjectItem
    {
    public iProjectItemDesignTime( )
      {
      FillInItemData();
      }
    public iProjectItemDesignTime( int listOrder )
      {
      FillInItemData();
      }
    private  void       FillInItemData()
      {
      PropertyBag  bag = new PropertyBag();

      bag.Add( new ObjProperty( "sampleProperty1" ){Value="Sample value1"} );
      bag.Add( new ObjProperty( "sampleProperty2" ){Value="Sample value2"} );

     
      // The item stays null here, so EvaluatedName and UnEvaluatedName return null.
      _itemPropertyBagContainer = new PropertyBagContainer( "project item" )
              {
              PropertyBag = bag,
              };
      _propertyBagVm.Container = _itemPropertyBagContainer;
      }

    }//iProjectItemDesignTime
}// iBuildNavigator
