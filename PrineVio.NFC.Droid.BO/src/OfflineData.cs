/*
 * Holds versioned binary lock data for offline use: common lock data in two forms, plus
 * string-keyed blobs per container type and per location.
 */
namespace PrineVio.NFC.Droid.BO
{
  using System.Collections.Generic;

  public class OfflineData
  {
    public int Version { get; set; }
    public byte[] CommonLockDataBinaryClean { get; set; }
    public byte[] CommonLockDataBinary { get; set; }
    public Dictionary<string, byte[]> ContainerTypeLockDataBinary { get; set; }
    public Dictionary<string, byte[]> LocationLockDataBinary { get; set; }
  }
}
