/*
 * Composes actions into one delegate that runs the first action, skipped when null, then each
 * following action in array order; the generic form passes the same argument to every one.
 */
using System;

namespace EvleTo
{
    public static class DelegateHelper
    {
        public static Action Chain(this Action firstAction, params Action[] subsequentActions)
        {
            return () =>
            {
                if (firstAction != null)
                    firstAction();

                // The array itself may be null, but a null entry in it is invoked unchecked and
                // throws when the chain runs.
                if (subsequentActions != null)
                    foreach (var action in subsequentActions)
                        action();
            };
        }

        public static Action<T> Chain<T>(this Action<T> firstAction, params Action<T>[] subsequentActions)
        {
            return (T param) =>
            {
                if (firstAction != null)
                    firstAction(param);

                if (subsequentActions != null)
                    foreach (var action in subsequentActions)
                        action(param);
            };
        }
    }
}
