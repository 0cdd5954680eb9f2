/*
 * Describes endpoints on net.tcp ports for two services: a download service and a pcmover service.
 * Each service's base class sets a shared base name and port. Each subclass then adds a contract
 * type, a short contract name and a version tag. The base constructor runs first, so Contract is
 * set after BaseName and the port. CreateEndpoint turns a URI back into the matching pcmover
 * endpoint.
 */
using Elretra.Tools.Helpers.Wcf;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using System;

namespace Elretra.PcmoverService.Infrastructure
{
	public class DownloadEndpoint : StandardBindingsEndpoint
	{
		public DownloadEndpoint()
		{
			BaseName = "lldownload";
			this.SetPort(Uri.UriSchemeNetTcp, 29723);
		}
	}

	public class DownloadControlEndpoint : DownloadEndpoint
	{
		public DownloadControlEndpoint()
		{
			Contract = new ContractInfo(typeof(IDownloadControl), "control", "v2.0041");
		}
	}

	public class DownloadMonitorEndpoint : DownloadEndpoint
	{
		public DownloadMonitorEndpoint()
		{
			Contract = new ContractInfo(typeof(IDownloadMonitor), "monitor", "v2.0041");
		}
	}

	public class DownloadQueryEndpoint : DownloadEndpoint
	{
		public DownloadQueryEndpoint()
		{
			Contract = new ContractInfo(typeof(IDownloadQuery), "query", "v2.0041");
		}
	}

	public class PcmoverEndpoint : StandardBindingsEndpoint
	{
		public static LlEndpoint CreateEndpoint(Uri uri)
		{
			// The throwaway instance is used only to read the URI's properties, and it is then
			// cleared so that an unmatched contract name returns null.
			var result = new StandardBindingsEndpoint();
			var info = result.GetUriProperties(uri);
			result = null;

			// For example, a contract name of "monitor" yields a PcmoverMonitorEndpoint, and any
			// unlisted name leaves result null.
			switch (info.ContractName)
			{
				case "query":
					result = new PcmoverQueryEndpoint();
					break;
				case "monitor":
					result = new PcmoverMonitorEndpoint();
					break;
				case "control":
					result = new PcmoverControlEndpoint();
					break;
			}

			if (result != null)
			{
				result.Uri = uri;
			}

			return result;
		}

		/// <summary>
		/// Protected, so instances come from the contract subclasses, including through
		/// CreateEndpoint.
		/// </summary>
		protected PcmoverEndpoint()
		{
			BaseName = "pcmoverservice";
			this.SetPort(Uri.UriSchemeNetTcp, 29719);
		}
	}

	public class PcmoverQueryEndpoint : PcmoverEndpoint
	{
		public PcmoverQueryEndpoint()
		{
			Contract = new ContractInfo(typeof(IPcmoverQuery), "query", "v2.0041");
		}
	}

	public class PcmoverMonitorEndpoint : PcmoverEndpoint
	{
		public PcmoverMonitorEndpoint()
		{
			Contract = new ContractInfo(typeof(IPcmoverMonitor), "monitor", "v2.0041");
		}
	}

	public class PcmoverControlEndpoint : PcmoverEndpoint
	{
		public PcmoverControlEndpoint()
		{
			Contract = new ContractInfo(typeof(IPcmoverControl), "control", "v2.0041");
		}
	}
}
