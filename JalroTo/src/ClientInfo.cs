/*
 * Describes the client device as a Json.NET object. Empty is a fallback with non-null strings,
 * "Unknown" platform fields, a fixed client version, and zero device type and screen sizes.
 */
namespace JalroTo
{
 using Newtonsoft.Json;
 
 /// <summary>
 ///  Vessel Client Device information
 /// </summary>
 [JsonObject]
 public class ClientInfo
 {
  [JsonProperty]
  public int DeviceType { get; set; }

  [JsonProperty]
  public string Manufacturer { get; set; }

  public string Model { get; set; }

  public string Product { get; set; }

  public string PlatformName { get; set; }

  public string PlatformVersion { get; set; }

  public string ClientVersion { get; set; }

  public float ScreenDensity { get; set; }

  public float ScreenWidth { get; set; }

  public float ScreenHeight { get; set; }

  /// <summary>
  /// This is a single shared instance, so assigning its properties changes it for every reader.
  /// </summary>
  public static readonly ClientInfo Empty = new ClientInfo() { Manufacturer = string.Empty, Model = string.Empty, Product = string.Empty, PlatformName = "Unknown", PlatformVersion = "Unknown", ClientVersion = "1.0.0.30" };
 }
}
