/*
 * Turns resource names into embedded image sources and picks one of three texts by a display-mode
 * setting. GetImage adds the resource namespace when it is missing, then returns a cached
 * ImageSource or creates one from the assembly holding App and caches it. The markup extension and
 * the string extension method both call GetImage, so they share one cache.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lansavik.WorkshopAssistant.Converters;

namespace lansavik.WorkshopAssistant.Extensions
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        /// <summary>
        /// Keyed by the full, prefixed resource name; entries are never removed, so each distinct
        /// name is resolved once and kept for the life of the process.
        /// </summary>
        private readonly static Dictionary<string, ImageSource> ms_dicResources = new Dictionary<string, ImageSource>();

        public static ImageSource GetImage(string strName)
        {
            if (strName == null)
            {
                return null;
            }

            // The prefix check ignores case, but the cache key does not, so differently cased
            // names given with the prefix become separate entries.
            if (strName.StartsWith("lansavik.WorkshopAssistant.Resources.", StringComparison.OrdinalIgnoreCase) == false)
            {
                strName = "lansavik.WorkshopAssistant.Resources." + strName;
            }

            if (ms_dicResources.ContainsKey(strName))
            {
                return ms_dicResources[strName];
            }
            else
            {
                var isImage = ImageSource.FromResource(strName, typeof(App));
                ms_dicResources.Add(strName, isImage);
                return isImage;
            }
        }     

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return ImageResourceExtension.GetImage(this.Source);
        }
    }

    /// <summary>
    /// Lets a resource name load its image directly, e.g. "IconIdle.png".GetImage().
    /// </summary>
    public static class ImageResourceExtensionProcedures
    {
        public static ImageSource GetImage(this string strName)
        {
            return ImageResourceExtension.GetImage(strName);
        }
    }

    #region Timesheet Display Mode Extensions
    public class TimesheetDisplayModeTextExtension : IMarkupExtension
    {
        public string Mode0 { get; set; }
        public string Mode1 { get; set; }
        public string Mode2 { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // The setting is read when the XAML value is provided, so later changes don't update
            // text already produced; unrecognised modes fall back to Mode0.
            switch (Settings.JobAssistant_ColumnDisplayMode)
            {
                case ColumnDisplayModeEnum.MEMBER:
                    return Mode0;
                case ColumnDisplayModeEnum.ASSEMBLY:
                    return Mode1;
                case ColumnDisplayModeEnum.PHASE:
                    return Mode2;
                default:
                    return Mode0;
            }
        }
    }
    #endregion Timesheet Display Mode Extensions
}
