/*
 * Defines one key/display settings row stored through SQLite, keyed by a Guid, with optional
 * boolean, string and integer values.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace Torretec.Common.FormBuilder.Models
{
    public class MDBTorretecSettings : IGuidPrimaryKey
    {
        /// <summary>
        /// The parameterless form leaves Id as Guid.Empty and every value null.
        /// </summary>
        public MDBTorretecSettings()
        {

        }

        /// <summary>
        /// Gives the row a fresh Guid. Any value not passed stays null.
        /// </summary>
        public MDBTorretecSettings(string key, string display, bool? bitValue = null, string stringValue = null, int? intValue = null)
        {
            Id = Guid.NewGuid();
            Key = key;
            Display = display;
            BitValue = bitValue;
            StringValue = stringValue;
            IntValue = intValue;
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public string Key { get; set; }

        public string Display { get; set; }

        public bool? BitValue { get; set; }

        public string StringValue { get; set; }

        public int? IntValue { get; set; }
    }

}
