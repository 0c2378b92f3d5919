/*
 * Defines a subscription status row for sqlite-net with an optional subscribed flag, an optional
 * status Guid and an optional payment day of the month.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class PartySubscriptionStatus : IGuidPrimaryKey, ISyncTable
    {
        public PartySubscriptionStatus()
        {

        }
        
        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }



        public Guid ChangedById { get; set; }
        public bool? IsSubscribed { get; set; }
        public Guid? SubscriptionStatusId { get; set; }
        /// <summary>
        /// A nullable int with no range check here, so any int value or NULL is stored as given.
        /// </summary>
        public int? PaymentMonthDay { get; set; }

        public bool ServerCreated { get; set; }

    }
}
