/*
 * An HTTP client for one camera address. It sends GET queries to CGI paths with shared credentials
 * and uploads firmware as a multipart POST. It also parses persistence responses into named
 * values, computes CRC-32 checksums of files and builds the query string for a static IP change.
 * Create validates the address, the Request methods fetch raw text, and the static parsers turn
 * that text into values. Request and UploadFirmwareAsync swallow failures and return an empty
 * string or false instead of throwing.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;
using SmartFrame.Basic;

namespace SmartFrame {
  public class SMSIPCamProxy {
    // по-умолчанию - кроме IP-адреса
    const string userName = "integrator";
    const string passWord = "integrator";

    // для настройки статического IP
    const string paramAsignment    = "]=";
    const string subnetMask        = "255.255.255.0";
    const string networkGateway    = "192.168.1.1";
    const string dnsip             = "8.8.8.8";
    const string dhcp              = "Off";

    // параметры настройки превоначальной установки ПО
    public const string ImageFileNameKey = "fna0";
    public const string ImageFileCRCKey  = "crc0";
    public const string FSFileNameKey    = "fna1";
    public const string FSFileCRCKey     = "crc1";
    public const string FWIDKey          = "fwid";
    public const string FWVersionKey     = "fwvs";
    public const string DateKey          = "tsdt";
    public const string TimeKey          = "tstm";

    private IPAddress ipAddress { get; set; }

    private Uri httpBase  { get { return new Uri("http://"+ipAddress.ToString()+"/"); } }

    public string InfoPath        { get; set; } = "info.cgi";
    public string NetworkPath     { get; set; } = "network.cgi";
    public string PersistencePath { get; set; } = "persistence.cgi";

    /// <summary>
    /// The timeout is in milliseconds and is applied to each WebRequest made by SingleWebClient.
    /// </summary>
    public int RequestTimeOut { get; set; } = 1000;

    #region AccessConstructors
    /// <summary>
    /// Returns null when address is null or its IsValid reports false.
    /// </summary>
    public static SMSIPCamProxy Create(NetworkAddress address) {
      if(null == address || !address.IsValid()) return null;
      return new SMSIPCamProxy(address.AsIPAddress);
    }
    /// <summary>
    /// Returns null when the text does not parse as an IP address.
    /// </summary>
    public static SMSIPCamProxy Create(string address) {
      return IPAddress.TryParse(address, out var ipAddress) ? new SMSIPCamProxy(ipAddress) : null;
    }
    private SMSIPCamProxy(IPAddress ip) {
      this.ipAddress = ip;
    }
    #endregion

    #region BaseURL
    public string RequestNetwork(string param = null) {
      return Request(param, NetworkPath);
    }

    public string RequestPersistence(string param = null) {
      return Request(param, PersistencePath);
    }

    /// <summary>
    /// The URL is the base address, then the path (InfoPath by default), then "?param" when param
    /// is not blank. Any exception, whether timeout, authentication or network, gives an empty
    /// string, so an empty string means either a failure or an empty body.
    /// </summary>
    public string Request(string param = null, string path = null) {
      try {
        var builder = httpBase?.ToString() + (path ?? InfoPath);
        if(false == String.IsNullOrWhiteSpace(param)) builder += "?" + param;

        using(var client = new SingleWebClient(RequestTimeOut) { Credentials = credentials }) {
          return client.DownloadString(builder);
        }
      } catch {}

      return string.Empty;
    }
    #endregion

    #region Firmware
    /// <summary>
    /// Blocks the caller until the asynchronous upload finishes.
    /// </summary>
    public bool UploadFirmware(string imageFile, string fileSystemFile, byte[] ifContent = null, byte[] fsContent = null) {
      return Task.Run(
        async () => await UploadFirmwareAsync(imageFile,fileSystemFile,ifContent,fsContent)
      ).Result;
    }

    // https://qna.habr.com/q/830708
    public async Task<bool> UploadFirmwareAsync(string imageFile, string fileSystemFile, byte[] ifContent = null, byte[] fsContent = null) {
      try {
        // https://stackoverflow.com/questions/42906537/posting-data-to-an-http-site-that-requires-ntlm-authentication-using-net-core
        AppContext.SetSwitch("System.Net.Http.UseSocketsHttpHandler", false);

        var credCache = new CredentialCache();
        // The credentials are offered only for the Digest scheme under this camera's base address.
        credCache.Add(httpBase, "Digest", credentials);

        using(var handler = new System.Net.Http.HttpClientHandler {
          Credentials              = credCache,
          UseDefaultCredentials    = false,
          PreAuthenticate          = true,
          AllowAutoRedirect        = false
        })
        using(var httpClient = new System.Net.Http.HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) }) {
          // https://stackoverflow.com/questions/9537856/multipart-form-data-file-upload-and-various-parameters-using-httpclient
          using(var form = new System.Net.Http.MultipartFormDataContent()) {
            // When either array is missing, both files are read from disk and any supplied array
            // is replaced. Both reads start before either is awaited, so they overlap.
            if(null == ifContent || null == fsContent) {
              var readIFTask = ReadAllBytesAsync(imageFile);
              var readFSTask = ReadAllBytesAsync(fileSystemFile);

              ifContent = await readIFTask;
              fsContent = await readFSTask;
            }
            
            var ifc = new System.Net.Http.ByteArrayContent(ifContent);
            var fsc = new System.Net.Http.ByteArrayContent(fsContent);

            ifc.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data");
            fsc.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data");

            // The device form expects the fields uploadfile, uploadfile2 and Submit; each file
            // name is taken from its path.
            form.Add(ifc,                                      "uploadfile",  System.IO.Path.GetFileName(imageFile));
            form.Add(fsc,                                      "uploadfile2", System.IO.Path.GetFileName(fileSystemFile));
            form.Add(new System.Net.Http.StringContent("Update"),   "Submit");

            var response = await httpClient.PostAsync($"{httpBase}update.cgi", form);

            // Redirects are disabled, so a 303 See Other reply counts as success. Any other
            // non-2xx status throws, which ends in a false result.
            if(HttpStatusCode.SeeOther == response.StatusCode) response.StatusCode = HttpStatusCode.OK;
            response.EnsureSuccessStatusCode();
          }

          return true;
        }
      } catch {}

      return false;
    }
    #endregion

    #region Persistence
    public Dictionary<string,string> GetPersistenceParameter() {
      return GetPersistenceParameter(RequestPersistence());
    }

    /// <summary>
    /// Splits the response into lines on '\n' and each line on '"'. For example,
    /// Data["Data9"]="abc"; gives pieces Data[, Data9, ]=, abc and ;. When the second piece matches
    /// keyword, the fourth is returned. The first match wins, and an empty string means no match or
    /// blank input.
    /// </summary>
    public static string GetParamValue(string response, string keyword) {
      if(String.IsNullOrWhiteSpace(response)) return string.Empty;
      if(String.IsNullOrWhiteSpace(keyword))  return string.Empty;

      var lines = response.Split(lineDelimiter);
      foreach(var line in lines) {
        var array = line.Split(substringDelimiter);
        if( 4 <= array.Length && paramAsignment.Equals(array[2]) && keyword.Equals(array[1])) {
          return array[3];
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Collects the key of every assignment line, in order, keeping duplicates.
    /// </summary>
    public static ICollection<string> GetParamKeys(string response) {
      var ret = new List<string>();
      if(String.IsNullOrWhiteSpace(response)) return ret;

      var lines = response.Split(lineDelimiter);
      foreach(var line in lines) {
        var array = line.Split(substringDelimiter);
        if( 4 <= array.Length && paramAsignment.Equals(array[2])) ret.Add(array[1]);
      }

      return ret;
    }

    /// <summary>
    /// Links a numbered Data slot on the device to a name; the slot text has the form name=value.
    /// </summary>
    private struct PersistenceParam {
      const string PersistanceParName = "Data";

      internal int    key;
      internal string name;
    
      /// <summary>
      /// %3D is the URL-encoded '=', so the result has the form DataN=name%3Dvalue; value is
      /// inserted as given.
      /// </summary>
      internal string GET(string value) {
        return $"{PersistanceParName}{key}={name}%3D{value}";
      }

      /// <summary>
      /// Returns null for a blank source, and an empty string when the slot text does not contain
      /// name. Otherwise it drops name and one separator character: for name fna0, "fna0=img.bin"
      /// gives "img.bin".
      /// </summary>
      internal string getValue(string source) {
        if(String.IsNullOrWhiteSpace(source)) return null;

        var ret = GetParamValue(source, $"{PersistanceParName}{key}");

        if(false == ret.Contains(name)) return string.Empty;
        return ret.Substring(name.Length+1);
      }
    }

    /// <summary>
    /// Builds a new slot-to-name dictionary on each access.
    /// </summary>
    public static Dictionary<int,string> PersistenceParameterKeys {
      get {
        Dictionary<int,string> ret = new Dictionary<int, string>();
        foreach(var par in persistenceParameter.Values) {
          ret[par.key] = par.name;
        }
        return ret;
      }
    }

    /// <summary>
    /// For a non-blank response, every known name gets an entry, empty when absent. A blank
    /// response gives an empty dictionary, because getValue returns null.
    /// </summary>
    public static Dictionary<string,string> GetPersistenceParameter(string response) {
      Dictionary<string,string> ret = new Dictionary<string, string>();

      foreach(var par in persistenceParameter.Values) {
        var value = par.getValue(response);
        if(null != value) {
          ret[par.name] = value;
        }
      }

      return ret;
    }

    /// <summary>
    /// Returns an empty string for an unknown key or a blank response.
    /// </summary>
    public static string GetPersistenceParameter(string key, string response) {
      foreach(var par in persistenceParameter.Values) {
        if(false == par.name.Equals(key)) continue;
        var value = par.getValue(response);
        if(null != value) return value;
      }

      return string.Empty;
    }

    /// <summary>
    /// Only names present in values produce a query fragment, and they come out in the table's
    /// order.
    /// </summary>
    public static ICollection<string> PersistenceParameterGET(Dictionary<string,string> values) {
      List<string> ret = new List<string>();

      foreach(var par in persistenceParameter.Values) {
        if(false == values.ContainsKey(par.name)) continue;

        ret.Add(par.GET(values[par.name]));
      }

      return ret;
    }
    #endregion

    #region CRC32
    /// <summary>
    /// The common reflected CRC-32 with polynomial 0xEDB88320, an initial value of all ones and a
    /// final inversion, computed bit by bit; the bytes of "123456789" give 0xCBF43926. The 32-bit
    /// result is widened to ulong.
    /// </summary>
    public static ulong CRC32(byte[] data) {
      uint ret = 0u;
      ret = ~ret;

      foreach(byte datum in data) {
        ret ^= datum;

        for(int i=0; i<8; ++i) {
          ret = (0!=(ret & 1)) ? (ret >> 1) ^ 0xEDB88320 : ret >> 1;
        }
      }

      return ~ret;
    }

    /// <summary>
    /// Returns false with crcCode 0 when the file is missing or cannot be read.
    /// </summary>
    public static bool CalcFileCRC(string fileName, out ulong crcCode) {
      crcCode = 0uL;
      if(false == System.IO.File.Exists(fileName)) return false;

      try {
        crcCode = CRC32(System.IO.File.ReadAllBytes(fileName));
        return true;
      } catch {}

      return false;
    }
    #endregion

    /// <summary>
    /// Always turns DHCP off; the mask and gateway default to the class constants, and the DNS
    /// server is fixed.
    /// </summary>
    public static string CreateArgumentIPChange(string newIPAddr, string subnetMask = subnetMask, string networkGateway = networkGateway) {
      return $"DHCP={dhcp}&IPv4Address={newIPAddr}&SubnetMask={subnetMask}&NetworkGateway={networkGateway}&DNSIPv4Address={dnsip}";
    }

    #region helpers
    /// <summary>
    /// A WebClient that applies the given millisecond timeout to every request it creates.
    /// </summary>
    private class SingleWebClient : WebClient {
      private readonly int timeOut = 1000;

      public SingleWebClient(int timeOut = 1000) {
        this.timeOut = timeOut; 
      }

      protected override WebRequest GetWebRequest(Uri address) {
        WebRequest request = base.GetWebRequest(address);
        request.Timeout    = timeOut;
        return request;
      }
    }

    private static char[] lineDelimiter      = { '\n' };
    private static char[] substringDelimiter = { '"' };        // "Data0=tsdt]=2021/07/30-11:25:39"
    /// <summary>
    /// One credential object is shared by all instances for both GET requests and firmware upload.
    /// </summary>
    static NetworkCredential credentials     = new NetworkCredential(userName, passWord);

    /// <summary>
    /// Each dictionary key repeats the key field of its entry, so slot numbers 9 to 16 map to the
    /// persistence names.
    /// </summary>
    static Dictionary<int, PersistenceParam> persistenceParameter =
      new Dictionary<int, PersistenceParam>() {
        { 9,  new PersistenceParam() { key =  9, name = ImageFileNameKey } },
        { 10, new PersistenceParam() { key = 10, name = ImageFileCRCKey }  },
        { 11, new PersistenceParam() { key = 11, name = FSFileNameKey }    },
        { 12, new PersistenceParam() { key = 12, name = FSFileCRCKey }     },
        { 13, new PersistenceParam() { key = 13, name = FWIDKey }          },
        { 14, new PersistenceParam() { key = 14, name = FWVersionKey }     },
        { 15, new PersistenceParam() { key = 15, name = DateKey }          },
        { 16, new PersistenceParam() { key = 16, name = TimeKey }          }
      };

    /// <summary>
    /// Opens the file with read sharing, sizes the buffer from the stream length and fills it with
    /// one ReadAsync call.
    /// </summary>
    private static async Task<byte[]> ReadAllBytesAsync(string path) {
      const int BUFFER_SIZE = 16534;

      using (System.IO.FileStream target = new System.IO.FileStream(
      path,
      System.IO.FileMode.Open, 
      System.IO.FileAccess.Read, 
      System.IO.FileShare.Read, 
      useAsync: true, 
      bufferSize: BUFFER_SIZE)) {
        byte[] buff = new byte[target.Length];
        await target.ReadAsync(buff, 0, (int)target.Length);
        return buff;
      }
    }
    #endregion
  }
}
