// Stand-in for the RPC library com.torvinex.rpc. A command goes out as an HTTP POST, through the
// WWW stand-in, to ServerUrl/ServiceName/RpcTypeCode: one batch of batch header, request header and
// request, encoded with raksha. The reply is a batch of batch response header, response header and,
// for a command that has one, its response.
using System;
using System.Collections;
using raksha;
using UnityEngine;

namespace com.torvinex.rpc
{
	public interface ICoroutineRunner
	{
		Coroutine StartCoroutine(IEnumerator routine);
	}

	public interface IAuditCommand
	{
		int RpcTypeCode { get; }
		ProtoItem CreateRequest();
	}

	public abstract class AbstractAuditCommand<ReqType> : IAuditCommand
		where ReqType : ProtoItem, new()
	{
		public abstract int RpcTypeCode { get; }
		protected abstract void PopulateRequest(ReqType req);

		public ProtoItem CreateRequest()
		{
			var req = new ReqType();
			PopulateRequest(req);
			return req;
		}
	}

	public abstract class AbstractRpcCommand<ReqType, RespType> : AbstractAuditCommand<ReqType>
		where ReqType : ProtoItem, new()
		where RespType : ProtoItem
	{
		protected abstract void HandleResponse(RespType resp);

		internal void Receive(ProtoItem resp)
		{
			HandleResponse((RespType)resp);
		}
	}

	/// <summary>
	/// One batch on the wire: its parts under keys 1, 2 and 3. Every part is sent, even when empty.
	/// </summary>
	public class RpcBatch : ProtoItem
	{
		public readonly ProtoItem[] parts;
		private readonly Type[] types;

		/// <summary>
		/// A batch to read, with the type of each part.
		/// </summary>
		public RpcBatch(params Type[] types)
		{
			this.types = types;
			parts = new ProtoItem[types.Length];
		}

		public RpcBatch(params ProtoItem[] parts)
		{
			this.parts = parts;
		}

		protected override void ReadKey(int _key, ProtoInput _input)
		{
			if (_key >= 1 && _key <= types.Length)
			{
				parts[_key - 1] = _input.ReadObject(types[_key - 1]);
			}
			else
			{
				_input.Skip();
			}
		}

		public override void Write(ProtoOutput _output)
		{
			for (int i = 0; i < parts.Length; ++i)
			{
				if (parts[i] != null)
				{
					_output.Write(i + 1, parts[i], true);
				}
			}
		}
	}

	public abstract class AbstractRpcService<BatchReqHeader, BatchRespHeader, ReqHeader, RespHeader>
		where BatchReqHeader : ProtoItem, new()
		where BatchRespHeader : ProtoItem, new()
		where ReqHeader : ProtoItem, new()
		where RespHeader : ProtoItem, new()
	{
		/// <summary>
		/// The server's address, such as http://127.0.0.1:8471.
		/// </summary>
		public string ServerUrl;

		/// <summary>
		/// Runs the coroutines of queued audits.
		/// </summary>
		public ICoroutineRunner Parent;

		public abstract string ServiceName { get; }
		protected abstract void PopulateBatchRequestHeader(BatchReqHeader header);
		protected abstract bool ReceivedBatchResponseHeader(BatchRespHeader header);
		protected abstract void PopulatePreRequestHeader(ReqHeader header, IAuditCommand cmd);
		protected abstract void PopulatePostRequestHeader(ReqHeader header, IAuditCommand cmd);
		protected abstract bool ReceivedResponseHeader(RespHeader header);

		/// <summary>
		/// Sends the command and hands it the response. An unreachable server, an HTTP error or a
		/// refused header leaves it without one.
		/// </summary>
		public IEnumerator ExecuteCoroutine<ReqType, RespType>(AbstractRpcCommand<ReqType, RespType> cmd)
			where ReqType : ProtoItem, new()
			where RespType : ProtoItem
		{
			return Send(cmd, typeof(RespType), cmd.Receive);
		}

		/// <summary>
		/// Sends an audit on the Parent's coroutines; it has no response.
		/// </summary>
		public void Queue(IAuditCommand cmd)
		{
			Parent.StartCoroutine(Send(cmd, null, null));
		}

		private IEnumerator Send(IAuditCommand cmd, Type respType, Action<ProtoItem> receive)
		{
			var batchHeader = new BatchReqHeader();
			PopulateBatchRequestHeader(batchHeader);
			var header = new ReqHeader();
			PopulatePreRequestHeader(header, cmd);
			ProtoItem req = cmd.CreateRequest();
			PopulatePostRequestHeader(header, cmd);

			var www = new WWW(ServerUrl + "/" + ServiceName + "/" + cmd.RpcTypeCode, new RpcBatch(batchHeader, header, req).ToBytes());
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Logger.WarnCh("rpc", ServiceName, cmd.RpcTypeCode, www.error);
				yield break;
			}

			var reply = new RpcBatch(typeof(BatchRespHeader), typeof(RespHeader), respType);
			reply.Merge(www.bytes);
			if (!ReceivedBatchResponseHeader((BatchRespHeader)reply.parts[0]) || !ReceivedResponseHeader((RespHeader)reply.parts[1]))
			{
				Logger.WarnCh("rpc", ServiceName, cmd.RpcTypeCode, "reply header refused");
				yield break;
			}
			if (receive != null)
			{
				receive(reply.parts[2]);
			}
		}
	}
}
