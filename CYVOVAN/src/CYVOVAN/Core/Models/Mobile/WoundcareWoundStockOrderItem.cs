/*
 * Stores one stock line of a wound stock order for sqlite-net and builds the form controls that
 * capture it. GetControls reads every WoundcareStockItem from the repository's SQLite connection,
 * sorted by name, and returns one bordered container control. The container holds a fixed list for
 * picking the stock item and a required decimal for the quantity used. The static Guids give these
 * controls the same ControlId on every call. The row links optionally to a stock order and a wound
 * progress record, and requires a stock item Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class WoundcareWoundStockOrderItem : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// These three ids are fixed, so each call to GetControls creates controls that carry the
        /// same ControlId values.
        /// </summary>
        public static Guid WoundcareWoundStockOrderItemContainerControlId = new Guid("2E9424B4-5C34-4AB2-B784-0B299734DD35");
        public static Guid StockItemControlId = new Guid("0B2A479E-5AC6-40E7-875A-D08234CCC139");
        public static Guid QuantityControlId = new Guid("FFC58FDA-F36A-49DE-B13C-13AD270F8B27");

        /// <summary>
        /// Awaits the repository's Database table of stock items and returns a list that always
        /// holds one container control. With no stock items, the item picker still exists but has
        /// no choices.
        /// </summary>
        public static async Task<List<TorretecControl>> GetControls(Torretec.Interfaces.IRepoService<SQLiteAsyncConnection> _repo, List<ExcludedObjectModel> excludedObjects, Guid projectId, string propertyName = "CurrentItem")
        {
            var controls = new List<TorretecControl>();

            var lookups = await _repo.Database.Table<WoundcareStockItem>().OrderBy(o => o.Name).ToListAsync();

            // The container gets the "Stock Used" group and "Stock Items" text, and a null
            // propertyName becomes an empty string. It defaults to "CurrentItem" when the caller
            // leaves it out.
            var containerControl = new TorretecControl { ControlId = WoundcareWoundStockOrderItemContainerControlId, GroupName = "Stock Used", ControlType = TorretecControlType.PanelWithBorder, Text = "Stock Items", PropertyName = propertyName ?? "" };



            // Its lookups come from WoundcareStockItem rows sorted by name, each giving the Id as
            // a string and the Name as the text. For example, rows named "Gauze" and "Bandage"
            // produce the lookups in the order Bandage, Gauze.
            var stockI = new TorretecControl
            {
                ControlId = StockItemControlId,
                ControlType = TorretecControlType.FixedList,
                ValueType = TorretecValueType.Guid,
                Text = "Stock Item",
                ControlLookups = (await _repo.Database.Table<WoundcareStockItem>().OrderBy(o => o.Name).ToListAsync()).Select(o => new ControlLookup(o.Id.ToString(), o.Name, false)).ToList(),
                
            };
            // A decimal control that stores a floating-point value and is marked required.
            var stockQuantity = new TorretecControl { ControlId  = QuantityControlId, ControlType = TorretecControlType.Decimal, ValueType = TorretecValueType.FloatingPoint, Text = "Quantity Used", IsRequired = true};


            // The two controls are placed inside the container in this order, picker first, so
            // they appear within its border.
            containerControl.InnerControls =  new List<TorretecControl>
            {
                stockI, stockQuantity
            };

            // Only the container is added to the list, and the item picker and quantity are
            // reached through its InnerControls.
            controls.Add(containerControl);


            return controls;

        }


        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }

        public bool ServerCreated { get; set; }


        /// <summary>
        /// Nullable, so an item can exist before it is tied to a stock order.
        /// </summary>
        public Guid? WoundcareWoundStockOrderId { get; set; }

        public Guid WoundcareStockItemId { get; set; }

        /// <summary>
        /// QuantityOrdered and QuantityUsed are nullable doubles, and each has its own optional
        /// nomination Guid.
        /// </summary>
        public double? QuantityOrdered { get; set; }

        public Guid? QuantityOrderedNominationId { get; set; }

        public double? QuantityUsed { get; set; }

        public Guid? QuantityUsedNominationId { get; set; }


        /// <summary>
        /// SQLite-Net Extensions' [ForeignKey] marks this nullable column as pointing at
        /// WoundcareWoundProgres for its relationship attributes.
        /// </summary>
        [ForeignKey(typeof(WoundcareWoundProgres))]
        public Guid? WoundcareWoundProgressId { get; set; }


    }
}
