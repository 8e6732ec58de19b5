//Generated RPC Definitions File
using System;
using System.ComponentModel;
namespace com.torvinex.cms.model
{
	public class ABTest : raksha.ProtoItem {
		/// <summary>
		/// Times are stored as milliseconds since RakshaConstants.Epoch. The DateTime properties
		/// below convert in both directions, so a value of 0 reads back as the epoch itself.
		/// </summary>
		[DefaultValue(0L)]
		public long createdMsecs = 0;
		[DefaultValue(0L)]
		public long startedMsecs = 0;
		[DefaultValue(0L)]
		public long archivedMsecs = 0;
		public System.DateTime created {
			get {
				return raksha.RakshaConstants.Epoch.AddMilliseconds(createdMsecs);
			}
			set {
				// The long cast truncates toward zero, so parts below a millisecond are lost. A
				// time one second after the epoch stores 1000.
				createdMsecs = (long)(value - raksha.RakshaConstants.Epoch).TotalMilliseconds;
			}
		}
		public System.DateTime started {
			get {
				return raksha.RakshaConstants.Epoch.AddMilliseconds(startedMsecs);
			}
			set {
				startedMsecs = (long)(value - raksha.RakshaConstants.Epoch).TotalMilliseconds;
			}
		}
		public System.DateTime archived {
			get {
				return raksha.RakshaConstants.Epoch.AddMilliseconds(archivedMsecs);
			}
			set {
				archivedMsecs = (long)(value - raksha.RakshaConstants.Epoch).TotalMilliseconds;
			}
		}
		public string id = string.Empty;
		public string description = string.Empty;
		public com.torvinex.cms.model.ABTestState state = ABTestState.ABTestDraft;
		public com.torvinex.cms.model.ABTestVariant[] variants = new ABTestVariant[0];
		public com.torvinex.cms.model.ABTestTarget targetType = ABTestTarget.ABTestNewUsers;
		public ABTest() { }
		/// <summary>
		/// Fields are matched by wire keys 1 to 8, and unknown keys are skipped instead of failing
		/// the read. Enums are read as uints and cast without any range check.
		/// </summary>
		protected override void ReadKey(int _key, raksha.ProtoInput _input) {
			switch (_key) {
			case 1: id = _input.ReadString(); break;
			case 2: description = _input.ReadString(); break;
			case 3: state = (com.torvinex.cms.model.ABTestState)_input.ReadUint(); break;
			case 4: createdMsecs = _input.ReadLong(); break;
			case 5: startedMsecs = _input.ReadLong(); break;
			case 6: archivedMsecs = _input.ReadLong(); break;
			case 7: variants = (com.torvinex.cms.model.ABTestVariant[])_input.ReadObjects(typeof(com.torvinex.cms.model.ABTestVariant)); break;
			case 8: targetType = (com.torvinex.cms.model.ABTestTarget)_input.ReadUint(); break;
			default: _input.Skip(); break;
			}
		}
		/// <summary>
		/// Zero timestamps and a null variants array are left out, so a reader keeps its defaults
		/// of 0 and an empty array. The strings and both enums are always written, even when empty
		/// or at their defaults.
		/// </summary>
		public override void Write(raksha.ProtoOutput _output) {
			_output.Write(1, id);
			_output.Write(2, description);
			_output.Write(3, (uint)state);
			if (createdMsecs != 0)_output.Write(4, createdMsecs);
			if (startedMsecs != 0)_output.Write(5, startedMsecs);
			if (archivedMsecs != 0)_output.Write(6, archivedMsecs);
			if (variants != null)_output.Write(7, variants);
			_output.Write(8, (uint)targetType);
		}
	}
}
