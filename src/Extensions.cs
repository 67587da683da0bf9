/*
 * Supplies independent, stateless extension helpers for string casing and trimming, image loading,
 * branch display, reflection-based property copying, conversion of templates and step
 * dictionaries, window centring, and an on-screen visibility test. Several of them throw on input
 * that is null, too short or missing a key instead of returning a fallback.
 */
using LibGit2Sharp;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static BPMN_RPA_Studio.Diagram;
using Syncfusion.UI.Xaml.Diagram;
using System.Linq;

namespace BPMN_RPA_Studio
{
    public static class Extensions
    {
        /// <summary>
        /// Upper-cases only the first character using the current culture, so abc becomes Abc.
        /// </summary>
        public static string FirstCharToUpper(this string input)
        {
            switch (input)
            {
                case null: throw new ArgumentNullException(nameof(input));
                case "": throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));
                default: return input.First().ToString().ToUpper() + input.Substring(1);
            }
        }

       
        /// <summary>
        /// Sets the size (32 by 32 by default), loads the relative URI as a bitmap and returns the
        /// same Image so that calls can be chained.
        /// </summary>
        public static Image GetBitmapInImage(this Image finalImage, string pngImagesource, int width = 32, int height = 32)
        {
            finalImage.Width = width;
            finalImage.Height = height;
            var uri = new Uri(pngImagesource, UriKind.Relative);
            BitmapImage srcBitMap = new BitmapImage(uri);
            finalImage.Source = srcBitMap;
            return finalImage;
        }
        /// <summary>
        /// In normal call syntax, Branch's own ToString instance method is chosen over this
        /// extension, so this runs only when called as Extensions.ToString(branch).
        /// </summary>
        public static string ToString(this Branch branch)
        {
            return branch.FriendlyName;
        }

        /// <summary>
        /// Only properties declared on T itself are considered, while source is searched by its
        /// runtime type, including inherited public properties.
        /// </summary>
        public static void Map<T, TU>(this T target, TU source)
        {
            // Get the writable properties and copy matching ones.
            var updates = typeof(T).GetTypeInfo().DeclaredProperties.Where(x => x.CanWrite).ToList();
            updates.ForEach(prop => 
         {
             var rsp = source.GetType().GetProperty(prop.Name);
             if (rsp != null)
             {
                 var value = rsp.GetValue(source, null);
                 // A value whose type doesn't fit the target property makes SetValue throw, which
                 // stops the copy partway through.
                 target.GetType().GetProperty(prop.Name).SetValue(target, value, null);
             }

         });
        }


        /// <summary>
        /// Input shorter than two characters throws, and a two-character string yields an empty
        /// one.
        /// </summary>
        public static string RemoveFirstAndLastCharacter(this string mystr)
        {
            // "abc" yields "b".
            return mystr.Substring(1, mystr.Length - 2);
        }

        /// <summary>
        /// abc becomes ab, and an empty string throws.
        /// </summary>
        public static string RemoveLastCharacter(this string mystr)
        {
            return mystr.Substring(0, mystr.Length - 1);
        }

        public static void ShowOnCenterParent(this Window win, Window parent)
        {
            // Uses the set Width and Height, so a parent with Left 100 and Width 800 and a window
            // with Width 400 give Left 300.
            win.Left = parent.Left + (parent.Width - win.Width) / 2;
            win.Top = parent.Top + (parent.Height - win.Height) / 2;
        }

        public static Dictionary<string, object> ToDictionary(this Template template)
        {
            var dct = new Dictionary<string, object>();

            Type t = typeof(Template);
            var props = t.GetProperties();
            foreach (var prop in props)
            {
                // Values are stored as strings, and a null property value throws here.
                dct.Add(prop.Name, prop.GetValue(template, null).ToString());
            }

            return dct;
        }

        public static bool IsUserVisible(this UIElement element)
        {
            if (!element.IsVisible)
                return false;

            // Only the direct visual parent is checked, and a parent that isn't a FrameworkElement
            // throws.
            var container = VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (container == null) throw new ArgumentNullException("container");

            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.RenderSize.Width, element.RenderSize.Height));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            // Any overlap counts, so a partly clipped element is still reported as visible.
            return rect.IntersectsWith(bounds);
        }

       

        public static StepShape ToStepShape(this Dictionary<string,object> dct)
        {
            StepShape node = new StepShape();
            node.step = dct;
            // name is optional and leaves Name unset when absent, but id is required, and a
            // missing id throws KeyNotFoundException.
            if (dct.ContainsKey("name"))
            {
                node.Name = dct["name"].ToString();
            }
            node.ID = dct["id"].ToString();
            return node;
        }
    }
}
