/*
 * XAML markup extension that turns the Text key into a string from the embedded resource table,
 * using the culture the multilingual plugin reports and falling back to the key itself when no
 * entry exists. The resource manager is created once, on first lookup.
 */
using System;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using Plugin.Multilingual;

namespace MasterApp.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "MasterApp.Resources.AppResource";

        static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null key returns an empty string without touching the resource manager.
            if (Text == null)
            {
                return "";
            }

            var ci = CrossMultilingual.Current.CurrentCultureInfo;
            var translation = resmgr.Value.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;
        }
    }
}
