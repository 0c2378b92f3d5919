/*
 * Numbers the value types a form field can hold from 1 to 11, and maps alias names onto those
 * numbers, so several names share one value.
 */
using System;


namespace Torretec.Common.FormBuilder.Models
{
    public enum TorretecValueType
    {
        /// <summary>
        /// Numbering starts at 1, so a default value of 0 matches no named member.
        /// </summary>
        Int = 1,
        Text = 2,
        Decimal = 3,
        Email = 4,

        Telephone=5,
        Bool=6,
        DateTime=7,
        Guid=8,
        String=9,
        FileCabinet = 10,
        PrescriptionRequest = 11,

        // Names the model forms use for the types above.
        Integer = Int,
        IntNumber = Int,
        /// <summary>
        /// Aliases equal their target: Number and Decimal are both 3, so a switch cannot list both
        /// as cases.
        /// </summary>
        Number = Decimal,
        DoubleType = Decimal,
        FloatingPoint = Decimal,
        MobileNumber = Telephone,
        Boolean = Bool,
        Date = DateTime,
        GuidType = Guid,
        LookupValue = Guid,
        SearchString = String,
        ListItem = String,
        File = FileCabinet,
        Picture = FileCabinet,
        PhotoChooser = FileCabinet
    }
}
