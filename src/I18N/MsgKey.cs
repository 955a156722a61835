/*
 * Pairs a message with its translation context as the dictionary key; equality needs both to
 * match, while hashing uses the message alone.
 */
using System;
namespace I18N
{
	internal struct MsgKey
	{
		public string message;
		public string context;

		public MsgKey(string m, string c) {
			message = m;
			context = c;
		}

		public override bool Equals(object obj) {
			if (obj is MsgKey) {
				return message.Equals(((MsgKey) obj).message) && context.Equals(((MsgKey) obj).context);
			} else return false;
		}

		public override int GetHashCode() {
			return message.GetHashCode();
		}
	}
}
