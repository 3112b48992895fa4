/*
 * Creates a label that opens its Url through the Xamarin.Essentials launcher when tapped. The tap
 * recognizer is added once, in the constructor, and reads Url at tap time, so a Url bound or
 * changed later is still the one opened.
 */
using System;
using Xamarin.Essentials;

using Xamarin.Forms;

namespace dentatsukun.Controls
{
    public class HyperlinkLabel : Label
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(
            propertyName: "Url",
            returnType: typeof(string),
            declaringType: typeof(HyperlinkLabel),
            defaultValue: default(string));

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }


        public HyperlinkLabel()
        {
            GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // A null or empty Url makes the tap do nothing. Any other string is passed
                        // to Launcher.OpenAsync as it is.
                        if (Url != null && Url != "")
                        {
                            await Launcher.OpenAsync(Url);
                        }
                    })
                });
        }
    }
}
