/*
 * A JSON payload paired with a tag saying whether it holds shipment or shop data.
 */
using System;

namespace PrineVio.NFC.Droid.BO.Retail.RequestModels
{
    public class DalriToRequestMessage
    {
        public string JsonData { get; set; }
        public RequestDataType Type { get; set; }
    }
    public enum RequestDataType
    {
        Shipment,
        Shop
    }

}
