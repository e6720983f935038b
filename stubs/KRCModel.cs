// Stand-in for the robot controller's model library, which can't be had here: the user-text
// configuration, held in memory.
using System.Collections.Generic;


namespace BelneVel.KRCModel
{
	public interface IKRCModel
	{
		UserText UserText { get; }
	}


	public class KrcModelStandIn : IKRCModel
	{
		private UserText userText = new UserText();

		public UserText UserText
		{
			get { return this.userText; }
		}
	}


	public class UserText
	{
		private Dictionary<string, string> texts = new Dictionary<string, string>();

		/// <summary>
		/// Returns "" when nothing is stored under the module and key.
		/// </summary>
		public string GetConfigString(string module, string key)
		{
			string s;
			if(this.texts.TryGetValue(module + "\n" + key, out s))
			{
				return s;
			}
			return "";
		}

		public bool SetConfigString(string value, string module, string key)
		{
			this.texts[module + "\n" + key] = value;
			return true;
		}
	}
}
