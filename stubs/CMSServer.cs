// Stand-in for the game's CMS server: HTTP on 127.0.0.1 at the given port. It answers the
// cmsservice RPC in the rpc stand-in's format and serves the files of its data folder under
// /files/. The folder's manifest.json names per content type its version, its file (a .gz file is
// served as it is) and optionally a bsdiff patch with the file it was made from, and the A/B tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using com.torvinex.cms;
using com.torvinex.cms.model;
using com.torvinex.network;
using com.torvinex.rpc;
using raksha;

public class CMSServer : IDisposable
{
	public class Content
	{
		public string type, version, file, patch, patchFrom;
	}

	public class Manifest
	{
		public Content[] content = new Content[0];
		public ABTest[] abTests = new ABTest[0];
	}

	private readonly string dataFolder;
	private readonly Manifest manifest;
	private readonly HttpListener listener = new HttpListener();
	private readonly List<ABTestUserAllocation> allocations = new List<ABTestUserAllocation>();

	public CMSServer(string dataFolder, int port)
	{
		this.dataFolder = dataFolder;
		var options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
		manifest = JsonSerializer.Deserialize<Manifest>(File.ReadAllText(Path.Combine(dataFolder, "manifest.json")), options);
		Url = "http://127.0.0.1:" + port;
		listener.Prefixes.Add(Url + "/");
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public string Url { get; private set; }

	/// <summary>
	/// The last GetCMSMetaInfo request received.
	/// </summary>
	public GetCMSMetaInfoReq LastMetaInfoRequest { get; private set; }

	public void Dispose()
	{
		listener.Close();
	}

	private void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return; // closed
			}
			string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
			byte[] reply = null;
			try
			{
				if (path.Length == 2 && path[0] == "files")
				{
					reply = ReadFile(path[1]);
				}
				else if (path.Length == 2 && path[0] == "cmsservice")
				{
					var body = new MemoryStream();
					context.Request.InputStream.CopyTo(body);
					reply = Call((CMSType)int.Parse(path[1]), body.ToArray());
				}
				context.Response.StatusCode = reply == null ? 404 : 200;
			}
			catch (Exception e)
			{
				Logger.ErrorCh("server", context.Request.Url, e.Message);
				context.Response.StatusCode = 500;
				reply = null;
			}
			if (reply != null)
			{
				context.Response.OutputStream.Write(reply, 0, reply.Length);
			}
			context.Response.Close();
		}
	}

	private byte[] ReadFile(string name)
	{
		string file = Path.Combine(dataFolder, name);
		return File.Exists(file) ? File.ReadAllBytes(file) : null;
	}

	/// <summary>
	/// The checksum of a content file's unzipped bytes; empty when the folder lacks it.
	/// </summary>
	private string Checksum(string name)
	{
		byte[] bytes = ReadFile(name);
		if (bytes == null)
		{
			return string.Empty;
		}
		return ChecksumCalculator.Calc(name.EndsWith(".gz") ? NetworkUtils.Decompress(bytes) : bytes);
	}

	private byte[] Call(CMSType type, byte[] body)
	{
		Type requestType;
		switch (type)
		{
		case CMSType.GetCMSMetaInfo: requestType = typeof(GetCMSMetaInfoReq); break;
		case CMSType.GetABTests: requestType = typeof(GetABTestsReq); break;
		case CMSType.AllocateABTests: requestType = typeof(AllocateABTestAudit); break;
		default: return null;
		}
		var batch = new RpcBatch(typeof(BatchRequestHeader), typeof(RequestHeader), requestType);
		batch.Merge(body);

		ProtoItem response = null;
		if (batch.parts[2] is GetCMSMetaInfoReq metaInfoReq)
		{
			LastMetaInfoRequest = metaInfoReq;
			response = new GetCMSMetaInfoResp { serverCmsMetaInfos = manifest.content.Select(c => MetaInfo(c, metaInfoReq)).ToArray() };
		}
		else if (batch.parts[2] is GetABTestsReq)
		{
			response = new GetABTestsResp { abTests = manifest.abTests, userAllocations = allocations.ToArray(), newUser = allocations.Count == 0 };
		}
		else
		{
			foreach (ABTestUserAllocation allocation in ((AllocateABTestAudit)batch.parts[2]).allocation)
			{
				allocations.RemoveAll(a => a.abTestId == allocation.abTestId);
				allocations.Add(allocation);
			}
		}
		return new RpcBatch(new BatchResponseHeader(), new ResponseHeader(), response).ToBytes();
	}

	/// <summary>
	/// A patchUrl is given only when the client holds the bytes that the patch was made from.
	/// </summary>
	private CMSMetaInfo MetaInfo(Content content, GetCMSMetaInfoReq req)
	{
		string patchFrom = content.patch == null ? null : Checksum(content.patchFrom);
		bool patch = patchFrom != null
			&& req.clientCmsMetaInfos.Any(client => client.type == content.type && client.checksum == patchFrom);
		return new CMSMetaInfo
		{
			type = content.type,
			version = content.version,
			checksum = Checksum(content.file),
			contentUrl = Url + "/files/" + content.file,
			patchUrl = patch ? Url + "/files/" + content.patch : string.Empty,
		};
	}
}
