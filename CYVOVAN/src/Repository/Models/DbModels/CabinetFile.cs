/*
 * Stored as a SQLite row keyed by Id, describing one file attached to a consultation. It records
 * the document type, storage URI, original file name, uploading user and timestamp, and raises
 * property-change notifications for bound views.
 */
using Torretec.Interfaces;
using SQLite;
using System;
using PropertyChanged;
using System.ComponentModel;

namespace Repository.Models.DbModels
{
    /// <summary>
    /// The PropertyChanged weaver makes the property setters raise the declared PropertyChanged
    /// event.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class CabinetFile : IGuidPrimaryKey, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid DocumentTypeId { get; set; }

        public Guid ConsultationId { get; set; }

        public string Uri { get; set; }

        public bool ServerCreated { get; set; }
        
        public string OriginalFileName { get; set; }

        public DateTime Datestamp { get; set; }

        public Guid UserId { get; set; }

        /// <summary>
        /// Not stored as a column. A null or empty Uri falls back to the bundled image name, so a
        /// bound picture always has a source.
        /// </summary>
        [Ignore]
        public string UriShowEmptyPictureIfNull
        {
            get
            {
                if(string.IsNullOrEmpty(Uri))
                   return "image_blue.png";
                return Uri;
            }
        }
    }
}
