/*
 * Holds one document entry of a digital cabinet list and derives display values from it. The
 * fallback image, the file icon glyph and the icon color are computed from Uri and FilePath on
 * each read rather than stored. The comparer treats entries as equal when their FilePath strings
 * match, so a distinct-style pass keeps one entry per path.
 */
using Repository.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace DorveLor.Core.Controls.Models
{
    public class DigitalCabinetGenericListItem
    {
        public DigitalCabinetGenericListItem() { }
        public HomeItemGroup SecondaryGroup { get; set; }
        public HomeItemGroup Group { get; set; }
        public string MainGroup { get; set; }
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public DateTime Date { get; set; }
        public string Uri { get; set; }
        public Guid DocumentTypeId { get; set; }
        public Guid DocumentCategoryId { get; set; }
        public Guid DigitalCabinetDocumentId { get; set; }
        public string FilePath { get; set; }
        public string Description { get; set; }

        public string UriShowEmptyPictureIfNull
        {
            get
            {

                // Both a null and an empty Uri fall back to the bundled placeholder image name.
                if (string.IsNullOrEmpty(Uri))
                    return "image_blue.png";
                else
                    return Uri;
            }
        }


        public Command Command { get; set; }

        public string FileIcon
        {
            get
            {
                try
                {

                    // A null FilePath makes the FileInfo constructor throw, which lands in the
                    // catch and yields the generic glyph. For "report.PDF" the extension is
                    // ".PDF", which this case-sensitive switch sends to the default.
                    var extension = new FileInfo(FilePath).Extension;


                    switch (extension)
                    {
                        case ".pdf":
                            return "\uF1C1";
                        case ".doc":
                        case ".docx":
                            return "\uF1C2";
                        case ".xls":
                        case ".xlsx":
                            return "\uF1C3";
                        case ".png":
                        case ".jpeg":
                        case ".jpg":
                            return "\uF1C5";
                        default:
                            return "\uF478";
                    }
                }
                catch
                {
                    return "\uF478";
                }
            }
        }
        public string IconColor
        {
            get
            {
                try
                {

                    // This uses the same extension lookup as FileIcon but maps to a hex color
                    // string, and images share the default color.
                    var extension = new FileInfo(FilePath).Extension;


                    switch (extension)
                    {
                        case ".pdf":
                            return "#e2574c";
                        case ".doc":
                        case ".docx":
                            return "#1565c0";
                        case ".xls":
                        case ".xlsx":
                            return "#165231";
                        case ".png":
                        case ".jpeg":
                        case ".jpg":
                            return "#434343";
                        default:
                            return "#434343";
                    }
                }
                catch
                {
                    return "#434343";
                }
            }
        }
    }
    class CompareDigitalCabinetGenericListItem : IEqualityComparer<DorveLor.Core.Controls.Models.DigitalCabinetGenericListItem>
    {
        public bool Equals(DigitalCabinetGenericListItem x, DigitalCabinetGenericListItem y)
        {
            // This is plain string equality on FilePath, so two entries with a null FilePath count
            // as equal.
            return y.FilePath == x.FilePath;
        }

        public int GetHashCode(DigitalCabinetGenericListItem obj)
        {
            // Null paths hash to 0, which matches Equals treating them as equal.
            return obj.FilePath?.GetHashCode() ?? 0;
        }
    }


}
