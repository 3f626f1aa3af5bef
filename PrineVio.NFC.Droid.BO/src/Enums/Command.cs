/*
 * Operations a user can choose, each with a Description attribute holding its display text; None
 * is -1, outside the range that starts at 0.
 */
using System;
using System.ComponentModel;

namespace PrineVio.NFC.Droid.BO.Enums
{
    public enum Command
    {
        None = -1,
        [Description("Register")]
        Register = 0,
        [Description("Submit")]
        Submit = 1,
        [Description("Correct Submission")]
        CorrectSubmission = 2,
        [Description("Pickup")]
        Pickup = 3,
        [Description("Correct pickup")]
        CorrectPickup = 4,
        [Description("Unregister")]
        Unregister = 5,
        [Description("Unregister SLId")]
        UnregisterSLId = 6,
        [Description("Identify")]
        Identify = 7,
        [Description("Set state")]
        SetState = 8,
        [Description("Demo")]
        Demo = 9,
        [Description("Prepare shipment")]
        PrepareShipment = 10,
        [Description("Ready for shipping")]
        ReadyForShipping = 11,
        /// <summary>
        /// Marked Obsolete, so any use of ReturnShipment raises a build warning that points to
        /// ContainerReturned.
        /// </summary>
        [Description("Shipment return")]
        [Obsolete("This value will be removed in future. Use Command.ContainerReturned instead.")]
        ReturnShipment = 12,
        [Description("Container returned")]
        ContainerReturned = 13
    }
}
