/*
 * Data shapes for licence registration. RegistrationModel carries the result handed back to
 * callers. RegistrationRequest holds the identifiers that are serialized and encrypted before
 * sending, and DataHolder wraps that ciphertext. RegistrationResponse, with the Status enum,
 * describes a reply of status, message and data.
 */
using PrineVio.NFC.Droid.BO.Contracts;
using PrineVio.NFC.Droid.BO.Enums;
using System;
using System.Runtime.Serialization;

namespace PrineVio.Registration.Models
{
    public class RegistrationModel : IRegistrationModel
    {
        public string SystemId { get; set; }
        public string InstallationId { get; set; }
        public string HandheldUid { get; set; }
        /// <summary>
        /// LicenseStatus comes from the NFC enums namespace and is a different type from the Status
        /// enum declared below.
        /// </summary>
        public LicenseStatus Status { get; set; }
        public DateTime NextSync { get; set; }
        public string EncryptedData { get; set; }
    }

    public enum Status
    {
        Success,
        Failed,
        Error
    }

    public class RegistrationRequest
    {
        public string SystemId { get; set; }

        public string InstallationId { get; set; }

        public string HandheldUid { get; set; }

        /// <summary>
        /// RegistrationSender fills this with the UTC date at midnight, so the time part is always
        /// zero.
        /// </summary>
        public DateTime SystemDate { get; set; }
    }

    /// <summary>
    /// Wraps the encrypted request sent to the licence service.
    /// </summary>
    public class DataHolder<T>
    {
        public DataHolder(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }

    public class RegistrationResponse
    {
        /// <summary>
        /// The DataMember attributes give these fields the lowercase names status, message and
        /// data.
        /// </summary>
        [DataMember(Name = "status")]
        public Status Status { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "data")]
        public string Data { get; set; }
    }
}
