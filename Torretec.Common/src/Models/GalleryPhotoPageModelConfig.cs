/*
 * Holds options for a photo gallery page: geotagging, where and under what name to save, which
 * sources are allowed, and collected photo items each paired with a Position.
 */
using Torretec.Common.FormBuilder.Models;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;

namespace Torretec.Common.Models {
    public class GalleryPhotoPageModelConfig  {
        public bool UserMultiplePhotoGallery { get; set; }
        public bool Geotag { get; set; }
        public String Directory { get; set; }
        public bool SaveToDevice { get; set; }
        public String FileName { get; set; }
        public List<Tuple<PhotoPageModelItem, Position>> Data { get; set; }
        /// <summary>
        /// Picking from the gallery is on unless turned off; picking files is off unless turned on.
        /// </summary>
        public bool AllowFromGallery { get; set; } = true;
        public bool AllowPickFiles { get; set; } = false;
        public string AllowedFileFormats { get; set; }
    }
}
