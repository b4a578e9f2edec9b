/*
 * Wraps an MSBuild evaluated ProjectItem for data binding, exposing its evaluated and unevaluated
 * include strings and a property-bag tree built from the item. Assigning Item rebuilds that tree
 * first and then raises change notifications, so listeners read the new tree. The view model
 * instance lives as long as the object, and each rebuild only swaps its Container.
 */
using System.Windows;
using System.Xaml;
using dorsato.root;
using dorsato.ToolBox;
using Microsoft.Build.Evaluation;

namespace iBuildNavigator
  {
  public class iProjectItem : XObjectNotifier
    {
    protected Microsoft.Build.Evaluation.ProjectItem              _item;
    protected PropertyBagContainer                                _itemPropertyBagContainer;
    /// <summary>
    /// Created once and never replaced, so bindings to ItemPropertyBagVm keep the same object while
    /// its container changes.
    /// </summary>
    protected PropertyBagVM                                       _propertyBagVm = new PropertyBagVM();

    public iProjectItem( ) 
      {
      }
    public iProjectItem( ProjectItem item ) 
      {
      _item = item;
      BuildItemPropertyBag();
      }

    public          ProjectItem                             Item
           {
           get                       { return _item;  }
           // Reassigning the same item returns early, which skips the rebuild and all
           // notifications.
           set { if( value == _item ) return;   _item = value;
                 BuildItemPropertyBag();
                 NotifyPropertyChanged( ()=> Item );
                 NotifyPropertyChanged( ()=> EvaluatedName );
                 NotifyPropertyChanged( ()=> UnEvaluatedName );
               }
           }
    public string                                                   EvaluatedName
           {
           get   { return _item == null ? null :_item.EvaluatedInclude;    }
           }
    public string                                                   UnEvaluatedName
           {
           get   { return _item == null ? null :_item.UnevaluatedInclude;    }
           }

    public PropertyBagVM                                            ItemPropertyBagVm
           {
           get     { return _propertyBagVm; }
           }
    public PropertyBag                                              ItemPropertyBag
           {
           // Returns the children of the root bag's first entry, so consumers see the item's
           // details without the wrapping level; null when nothing was parsed.
           get     { return _itemPropertyBagContainer != null && _itemPropertyBagContainer.PropertyBag != null ?  _itemPropertyBagContainer.PropertyBag[0].Children : null; }
           }

    /// <summary>
    /// Clears the old container before the null check, so setting Item to null leaves an empty tree
    /// and a null ItemPropertyBag rather than stale details.
    /// </summary>
    private  void           BuildItemPropertyBag( )
      {
      if( _propertyBagVm.Container != null ) _propertyBagVm.Container.Clear(); 
      if( _item == null )
        {
        _itemPropertyBagContainer = null;
        _propertyBagVm.Container = null;
        NotifyPropertyChanged( () => ItemPropertyBag );
        return;
        }
      _itemPropertyBagContainer = PropertyBagContainer.ParseObject( _item );
      // The root bag takes the evaluated include as its name, so the tree is labelled with the
      // item's resolved name.
      if( _itemPropertyBagContainer.PropertyBag != null ) _itemPropertyBagContainer.PropertyBag.Name = EvaluatedName;
      _propertyBagVm.Container = _itemPropertyBagContainer;
      NotifyPropertyChanged( () => ItemPropertyBagVm );
      NotifyPropertyChanged( () => ItemPropertyBag );
      }
    }// iProjectItem
}// iBuildNavigator
