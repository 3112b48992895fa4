/*
 * Extends WebView with a bindable Uri and a single slot for a string callback. InvokeAction
 * forwards a string to whichever callback RegisterAction stored last. Cleanup empties the slot, so
 * the view no longer holds a reference to that callback.
 */
using dentatsukun;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Controls
{
    public class HybridWebView : WebView
    {

        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Only one callback is held. Registering again replaces the earlier one rather than adding
        /// to it.
        /// </summary>
        Action<string> action;

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        /// <summary>
        /// Returns quietly when no callback is registered or the data is null, so callers need not
        /// check first.
        /// </summary>
        public void InvokeAction(string data)
        {
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }
    }

}
