/*
 * Fetches the component list from a web service and passes it, with the paths given on the command
 * line, to BackupRuntime.UpdateComponents, then prints the result. Main first creates an
 * EmbeddedAssemblyLoader, whose static constructor hooks the AppDomain resource and assembly
 * resolve events before any RestSharp or Json.NET code runs. RestHelper.GetRequest builds one JSON
 * request, retries when no response comes back, and turns any exception into a logged null. The
 * remaining classes are property bags for manifests, fiscal session data, results and merchant
 * records, plus a lazily built resource accessor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using RestSharp;
using Newtonsoft.Json;

namespace FileBackup
{
	/// <summary>
	/// The constructor discards str, so the attribute carries no data at run time.
	/// </summary>
	internal class AssemblyInfoAttribute : global::System.Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}

	/// <summary>
	/// Both ResourceManager and Logo go through the lazily created manager, and Logo uses the
	/// Culture value set here.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	internal class Resources2
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;
		internal Resources2()
		{
		}
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// The manager is built on first use and then reused. Its base name comes from
				// StringResolver.de and its resources are looked up in this class's assembly.
				if (resourceMan == null)
				{
					resourceMan = new global::System.Resources.ResourceManager(StringResolver.de(240), typeof(Resources2).Assembly);
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				// A null culture lets ResourceManager fall back to the current UI culture.
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static global::System.Drawing.Bitmap Logo
		{
			get
			{
				// GetObject returns null for a missing name. A resource of another type makes the
				// cast throw InvalidCastException.
				return (global::System.Drawing.Bitmap)ResourceManager.GetObject(StringResolver.de(247), resourceCulture);
			}
		}
	}

	internal partial class EmbeddedAssemblyLoader
	{
		private static readonly Assembly mainAssembly;

		/// <summary>
		/// Runs once, at the first `new EmbeddedAssemblyLoader()` in Main. The handlers are
		/// subscribed before Assembly.Load, so a load the runtime cannot satisfy alone reaches
		/// ResolveAssembly.
		/// </summary>
		static EmbeddedAssemblyLoader()
		{
			AppDomain.CurrentDomain.ResourceResolve += ResolveResource;
			AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
			EmbeddedAssemblyLoader.mainAssembly = Assembly.Load(GetFullName(Assembly.GetExecutingAssembly()));
		}

		/// <summary>
		/// Constructing an instance only forces the static constructor to run. The instance holds
		/// no state.
		/// </summary>
		public EmbeddedAssemblyLoader()
		{
		}
	}

	/// <summary>
	/// Run sets only Path. The other members keep their defaults: null strings, DateTime.MinValue
	/// and 0.
	/// </summary>
	internal class ComponentManifest
	{
		public ComponentManifest()
		{

		}

		private string name;
		private string path;
		private DateTime versionDate;
		private string componentUrl;
		private int enabledDownload;
		private string version;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public string Path
		{
			get { return path; }
			set { path = value; }
		}
		public DateTime VersionDate
		{
			get { return versionDate; }
			set { versionDate = value; }
		}
		public string ComponentUrl
		{
			get { return componentUrl; }
			set { componentUrl = value; }
		}
		public int EnabledDownload
		{
			get { return enabledDownload; }
			set { enabledDownload = value; }
		}
		public string Version
		{
			get { return version; }
			set { version = value; }
		}
	}

	/// <summary>
	/// Every field is a string left null until set. No property validates or converts its value.
	/// </summary>
	internal class FiscalSessionData
	{
		public FiscalSessionData()
		{
		}
		private string numeroSessao;
		private string xmlRecebido;
		private string xmlMFE;
		private string numeroDocumento;
		private string maqSolicitante;
		private string ipInterno;
		private string ipExterno;
		private string xmlAssinado;
		private string cnpjContribuinte;
		private string inscricaoEstadualContribuinte;
		private string cnpjSoftwarehouse;
		private string softwarehouseKey;
		private string dataHoraTransacao;
		private string seq;
		private string codigoAtivacao;
		private string xmlVendaRetorno;
		public string NumeroSessao
		{
			get { return numeroSessao; }
			set { numeroSessao = value; }
		}
		public string XmlRecebido
		{
			get { return xmlRecebido; }
			set { xmlRecebido = value; }
		}
		public string XmlMFE
		{
			get { return xmlMFE; }
			set { xmlMFE = value; }
		}
		public string NumeroDocumento
		{
			get { return numeroDocumento; }
			set { numeroDocumento = value; }
		}
		public string MaqSolicitante
		{
			get { return maqSolicitante; }
			set { maqSolicitante = value; }
		}
		public string IPInterno
		{
			get { return ipInterno; }
			set { ipInterno = value; }
		}
		public string IPExterno
		{
			get { return ipExterno; }
			set { ipExterno = value; }
		}
		public string XmlAssinado
		{
			get { return xmlAssinado; }
			set { xmlAssinado = value; }
		}
		public string CnpjContribuinte
		{
			get { return cnpjContribuinte; }
			set { cnpjContribuinte = value; }
		}
		public string InscricaoEstadualContribuinte
		{
			get { return inscricaoEstadualContribuinte; }
			set { inscricaoEstadualContribuinte = value; }
		}
		public string CnpjSoftwarehouse
		{
			get { return cnpjSoftwarehouse; }
			set { cnpjSoftwarehouse = value; }
		}
		public string SoftwarehouseKey
		{
			get { return softwarehouseKey; }
			set { softwarehouseKey = value; }
		}
		public string DataHoraTransacao
		{
			get { return dataHoraTransacao; }
			set { dataHoraTransacao = value; }
		}
		public string Seq
		{
			get { return seq; }
			set { seq = value; }
		}
		public string CodigoAtivacao
		{
			get { return codigoAtivacao; }
			set { codigoAtivacao = value; }
		}
		public string XmlVendaRetorno
		{
			get { return xmlVendaRetorno; }
			set { xmlVendaRetorno = value; }
		}

    }

	/// <summary>
	/// Code and Message are both null until assigned.
	/// </summary>
	internal class OperationResult
	{
		public OperationResult()
		{
		}

		private string code;
		private string message;

		public string Code
		{
			get { return code; }
			set { code = value; }
		}
		public string Message
		{
			get { return message; }
			set { message = value; }
		}
	}
}

namespace easync.Models
{
	#region MerchantSystems
	/// <summary>
	/// Dates, state and flags are all kept as strings, so nothing here parses or checks them.
	/// </summary>
	public class MerchantSystems
	{
		public MerchantSystems() {}

		private string date;
		private string lastIp;
		private string mfeState;
		private string isServerValue;
		private string dateUpdate;
		private string merchantId;
		private string merchantJson;
		private string merchantServer;
		private string componentsInUse;
		private string softwareHouseId;
		private string mfeActivateCode;
		private string merchantSystemId;
		private string hashSoftWareHouse;
		private string mfeCertificateType;
		private string merchantIntegradorKey;

		public string Date
		{
			get { return date; }
			set { date = value; }
		}

		public string LastIp
		{
			get { return lastIp; }
			set { lastIp = value; }
		}

		public string MfeState
		{
			get { return mfeState; }
			set { mfeState = value; }
		}

		/// <summary>
		/// If Json.NET writes this class, the name comes out as isServer, unlike its PascalCase
		/// siblings. Reading matches names case-insensitively either way.
		/// </summary>
		public string isServer
		{
			get { return isServerValue; }
			set { isServerValue = value; }
		}

		public string DateUpdate
		{
			get { return dateUpdate; }
			set { dateUpdate = value; }
		}

		public string MerchantId
		{
			get { return merchantId; }
			set { merchantId = value; }
		}

		public string MerchantJSON
		{
			get { return merchantJson; }
			set { merchantJson = value; }
		}

		public string MerchantServer
		{
			get { return merchantServer; }
			set { merchantServer = value; }
		}

		public string ComponentsInUse
		{
			get { return componentsInUse; }
			set { componentsInUse = value; }
		}

		public string SoftwareHouseId
		{
			get { return softwareHouseId; }
			set { softwareHouseId = value; }
		}

		public string MfeActivateCode
		{
			get { return mfeActivateCode; }
			set { mfeActivateCode = value; }
		}

		public string MerchantSystemId
		{
			get { return merchantSystemId; }
			set { merchantSystemId = value; }
		}

		public string HashSoftWareHouse
		{
			get { return hashSoftWareHouse; }
			set { hashSoftWareHouse = value; }
		}

		public string MfeCertificateType
		{
			get { return mfeCertificateType; }
			set { mfeCertificateType = value; }
		}

		public string MerchantIntegradorKey
		{
			get { return merchantIntegradorKey; }
			set { merchantIntegradorKey = value; }
		}
	}
	#endregion
}

namespace FileBackup
{
	#region Request
	internal static class RestHelper
	{
		/// <summary>
		/// The request URL is uri and route joined by a format string. The method returns the first
		/// non-null response, or null after an exception.
		/// </summary>
		internal static IRestResponse GetRequest(string route, dynamic body, Method method = Method.POST, string uri = null)
		{
			try
			{
				// When no uri is given, the base address comes from ServiceConstants.ServiceUrl().
				if (uri == null)
				{
					uri = ServiceConstants.ServiceUrl();
				}
				// This setting is process-wide, so it also applies to later ServicePointManager
				// connections made anywhere in the process.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
				RestClient restClient = new RestClient(string.Format(StringResolver.de(502), uri, route));
				RestRequest restRequest = new RestRequest(method)
				{
					RequestFormat = DataFormat.Json
				};
				// int.MaxValue milliseconds is about 24.8 days (2147483647 / 86400000), so a
				// stalled call effectively waits without limit.
				restRequest.ReadWriteTimeout = int.MaxValue;
				restRequest.Timeout = int.MaxValue;
				restRequest.AddHeader(StringResolver.de(515), StringResolver.de(540));
				restRequest.AddHeader(StringResolver.de(603), StringResolver.de(620));
				if (body != null)
				{
					if (method != Method.GET)
					{
						// The cast to object binds AddJsonBody at compile time instead of through
						// the dynamic binder.
						restRequest.AddJsonBody((object)body);
					}
					else
					{
						// For GET, the body must enumerate items exposing Name and Value at run
						// time. Otherwise the binder throws, and the catch below logs the
						// exception and returns null.
						foreach (dynamic current in body)
						{
							restRequest.AddParameter(current.Name, current.Value);
						}
					}
				}
				// Execute is called at most five times: tries takes the values 0 to 4 while passing
				// the test. The loop stops at the first non-null response, whatever its HTTP
				// status.
				int tries = 0;
				IRestResponse response = null;
				while (response == null && tries++ < 5)
				{
					response = restClient.Execute(restRequest);
				}
				return response;
			}
			catch (Exception ex)
			{
				// Failures while building or sending the request are logged and swallowed, so
				// callers see null, the same as when no response arrives.
				ErrorLogger.Log(ex.Message, StringResolver.de(341), StringResolver.de(763), false);
			}
			return null;
		}
	}
	#endregion
}

namespace FileBackup
{
	internal static class Program
	{
		/// <summary>
		/// The loader must exist before Run, so its resolve handlers are in place when Run's
		/// dependencies load.
		/// </summary>
		private static void Main(string[] args)
		{
			new EmbeddedAssemblyLoader();
			Run(args);
		}

		// Kept apart from Main, so RestSharp and Json.NET are first needed after the loader is hooked.
		private static void Run(string[] args)
		{
			// No body is sent, so no query parameters are added, and the base address comes from
			// ServiceConstants.
			IRestResponse response = RestHelper.GetRequest("components", null, Method.GET);
			// Null covers a thrown exception. IsSuccessful is false for a non-success status or a
			// transport failure. In both cases no files are touched.
			if (response == null || !response.IsSuccessful)
			{
				Console.WriteLine("The service did not answer; nothing was changed.");
				return;
			}
			// A body that is not a JSON array makes this throw, and nothing here catches it. A
			// literal null body yields a null list, which is passed on unchanged.
			var files = JsonConvert.DeserializeObject<List<Dictionary<string, dynamic>>>(response.Content);
			var components = new List<ComponentManifest>();
			// Each argument becomes one manifest holding only its path, so `FileBackup a.dll
			// b.dll` gives two. With no arguments the list is empty but UpdateComponents is still
			// called.
			foreach (string arg in args)
			{
				components.Add(new ComponentManifest { Path = arg });
			}
			// The working folder is a FileBackup subfolder of the user's temp directory, such as
			// %TEMP%\FileBackup. The printed text is whatever the returned value's ToString gives.
			Console.WriteLine(BackupRuntime.UpdateComponents(components, files, Path.Combine(Path.GetTempPath(), "FileBackup")));
		}
	}
}
