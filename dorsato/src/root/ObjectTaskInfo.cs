/*
 * Enumerations for a task's progress state and final outcome.
 */
using System.Linq.Expressions;

namespace dorsato.root
{
	public enum ObjectTaskStatus { initialized, running, started, success, inError, partialError, unknown };
	public enum StatusFinal { ok, inError, warning, unknown };
}
