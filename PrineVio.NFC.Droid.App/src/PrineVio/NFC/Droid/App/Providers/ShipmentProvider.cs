/*
 * Keeps shipments as encrypted JSON files named by shipment id in one folder on external storage,
 * and otherwise reaches the REST adapter for fetching, state changes and container names.
 * GetShipmentForShipping prefers the disk copy and falls back to the web. SaveShipmentOnDisk and
 * GetShipmentFromDisk are inverses: serialize then encrypt, and decrypt then deserialize. The
 * static methods resolve the folder and purge files older than seven days, and ApplyLockData makes
 * sure a shipment has a named container for a given lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.OS;
using BRIDALIA.Loggers;
using PrineVio.NFC.Droid.App.Helpers;
using PrineVio.NFC.Droid.BO;
using PrineVio.NFC.Droid.BO.Retail;
using PrineVio.NFC.Droid.RestApi.Clients.DalriTo;
using PrineVio.NFC.Droid.RestApi.Clients.DalriTo.Contracts;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace PrineVio.NFC.Droid.App.Providers
{
    public class ShipmentProvider
    {

        public ShipmentProvider(string appMode, string baseUrl)
        {
            dalriToRestApiAdapter = new DalriToRestApiAdapter(new RestApiHelper(appMode, baseUrl), FileSystemHelper.GetApiTokenFilePath());
        }

        /// <summary>
        /// Created once in the constructor with the API token file path and shared by every adapter
        /// call below.
        /// </summary>
        private DalriToRestApiAdapter dalriToRestApiAdapter;

        public bool ShipmentExists(string id)
        {
            bool exists = false;
            string shipmentsPath = GetShipmentsPath();

            if (Directory.Exists(shipmentsPath))
            {
                // The id is used as a search pattern, so it matches the file of that exact name
                // unless it holds the wildcards * or ?.
                var files = Directory.GetFiles(shipmentsPath, id);
                if (files != null)
                    if (files.Count() > 0)
                        exists = true;
            }
            return exists;
        }

        public Shipment GetShipmentFromDisk(string id)
        {
            Shipment selectedShipment = null;
            string shipmentsPath = GetShipmentsPath();
            // Unlike ShipmentExists this does not check the folder first, so Directory.GetFiles
            // throws if the folder is missing.
            string[] shipmentFiles = Directory.GetFiles(shipmentsPath, id);

            if (shipmentFiles.Length > 0)
            {
                // Only the first match is read, and a missing shipment returns null.
                selectedShipment = JsonConvert.DeserializeObject<Shipment>(CryptoHelpers.Decrypt(File.ReadAllText(shipmentFiles[0])));
            }
            return selectedShipment;
        }

        public Shipment GetShipmentForShipping(string id)
        {
            Shipment shipment = null;
            // A saved copy wins over the web, keeping the locally stored etag state.
            if (ShipmentExists(id))
            {
                /*if shipment is in path*/
                shipment = GetShipmentFromDisk(id); // because of etags
            }
            else
            {
                /*Load shipment from web*/
                shipment = dalriToRestApiAdapter.GetShipment(id);
            }
            return shipment;
        }

        public bool PrepareShipment(Shipment shipment)
        {
            return dalriToRestApiAdapter.PrepareShipment(shipment);
        }

        public bool ReadyForShipping(Shipment shipment)
        {
            return dalriToRestApiAdapter.ReadyForShipping(shipment);
        }

        public bool ReturnShipment(Shipment shipment)
        {
            return dalriToRestApiAdapter.ReturnShipment(shipment);
        }

        public void DeleteLockData(ref Shipment shipment)
        {
            try
            {
                // A null Containers list or a container without a SecurityLock throws; the
                // exception is logged and rethrown.
                shipment.Containers.ToList().ForEach(x => {
                    // The lock data becomes an empty list, not null, while the verification is
                    // cleared to null.
                    x.SecurityLock.LockData = new List<byte[]>();
                    x.SecurityLock.LockVerification = null;
                });
            }
            catch (Exception e)
            {
                ApplicationLogger.LogError(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }



        public void SaveShipmentOnDisk(Shipment shipment)
        {
            try
            {
                string shipmentPath;
                string consolidatedShipmentsPath = GetShipmentsPath();
                string serializedShipment = JsonConvert.SerializeObject(shipment);


                if (!Directory.Exists(consolidatedShipmentsPath))
                {
                    Directory.CreateDirectory(consolidatedShipmentsPath);
                }

                // The file name is the bare shipment id, which is what ShipmentExists and
                // GetShipmentFromDisk search for.
                shipmentPath = Path.Combine(consolidatedShipmentsPath, shipment.Id);
                if (File.Exists(shipmentPath) && !File.Exists(shipmentPath + "_1"))
                {
                    // The old file is kept under "_1" until the new one is fully written, so an
                    // interrupted write leaves a previous copy behind. A copy that an interrupted
                    // write left is kept, as the file beside it may be incomplete.
                    File.Move(shipmentPath, shipmentPath + "_1"); // This creates a copy of the file in case the application closes while you are writing the file.
                }

                // File.Create truncates any file already at this path before the encrypted text is
                // written.
                using (FileStream file = File.Create(shipmentPath))
                {
                    byte[] serializedShipmentBytes = System.Text.Encoding.UTF8.GetBytes(CryptoHelpers.Encrypt(serializedShipment));
                    file.Write(serializedShipmentBytes, 0, serializedShipmentBytes.Length);
                }

                // Runs only after the using block has closed the stream, so the backup goes only
                // once the new file is complete.
                if (File.Exists(shipmentPath + "_1"))
                {
                    File.Delete(shipmentPath + "_1"); // Delete the copy in case the application actually finished writing the file.
                }
            }
            catch (Exception e)
            {
                ApplicationLogger.LogError(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        public static void DeleteOldShipmentsFromDisk()
        {
            string SubPath = GetShipmentsPath();

            if (Directory.Exists(SubPath))
            {
                // This takes every file in the folder, "_1" backups included.
                string[] files = Directory.GetFiles(SubPath);
                foreach (var x in files)
                {
                    DateTime lastWriteTime = File.GetLastWriteTime(x);
                    // Uses local time: a file last written 8 days ago gives 8 > 7 and is deleted,
                    // one written 6.5 days ago is kept.
                    if ((DateTime.Now - lastWriteTime).TotalDays > 7)
                        File.Delete(x);
                }
            }
        }

        public static string GetShipmentsPath()
        {
            // Resolves to <external storage root>/Android/Data/<package name>/files/.estrel.
            return Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, 
                "Android/Data/" + AppInfo.PackageName + "/files/.estrel");
        }

		internal void ApplyLockData(ref Shipment shipment, LockData lockData)
        {
			// A null shipment or null lock data leaves the shipment unchanged.
			if (shipment != null && lockData != null)
            {
				//Expose lock
				if (shipment.Containers == null)
				    shipment.Containers = new List<Container>();

				// Containers are matched by lock id as a string; with no match a placeholder is
				// added with a null Id and an empty Name so the name lookup below fills it.
				if (!shipment.Containers.ToList().Exists(x => x.SecurityLock.Id == lockData.SLId.ToString()))
					shipment.Containers.Add(
						new Container
						{
							Id = null,
                            SecurityLock = new SecurityLock
                            {
                                Id = lockData.SLId.ToString(),
                            },							
							Name = string.Empty
						});

                // The search is repeated after the possible add, so a match always exists here and
                // the index is never -1.
                int containerIndex = shipment.Containers.IndexOf(shipment.Containers.ToList().Find(x => x.SecurityLock.Id == lockData.SLId.ToString()));

				// The adapter is asked only when the name is empty, so containers already named
				// are not queried again.
				if (string.IsNullOrEmpty(shipment.Containers[containerIndex].Name)) {
					shipment.Containers[containerIndex].Name = GetContainerName(lockData.SLId.ToString());
				}
			}
        }

        private string GetContainerName(string containerId)
        {
            return dalriToRestApiAdapter.GetContainer(containerId);
        }
	}
}
