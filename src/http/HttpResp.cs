/*
 * Collects the text of one HTTP response with a ready flag, plus two side maps of string and
 * object values that request handling can leave for later code to take once.
 */
using System.Text;

namespace draterel.http
{
	public class HttpResp
	{
        private static readonly string TAG = "HttpResp";

		private readonly StringBuilder respBuilder;
		private bool ready;
		private readonly Dictionary<string, string> passFields;
		private readonly Dictionary<string, Object> passObjects;

		public HttpResp()
		{
            string tag = TAG + "/HttpResp";
            respBuilder = new StringBuilder();
			ready = false;
			passFields = new Dictionary<string, string>();
			passObjects = new Dictionary<string, Object>();
			Tclog.D(tag, "v");
        }

		public void Add(string s)
		{
			respBuilder.Append(s);
		}

		public String GetResponse()
		{
			return respBuilder.ToString();
		}

		public void SetReady()
		{
			ready = true;
		}

		public bool IsReady()
		{
			return ready;
		}

        public void AddPassField(string key, string value)
        {
            passFields[key] = value;
        }

		public void AddPassObject(string key, Object value)
        {
            passObjects[key] = value;
        }
		
		/// <summary>
		/// Removes the entry as it returns it, so a second pop of the same key gives null.
		/// </summary>
		public string PopPassFieldValue(string key)
		{
			if (passFields.TryGetValue(key, out string value))
			{
				//transfers table, get it once only!
				passFields.Remove(key);
				return value;
			}
			return null;
		}

		public Object PopPassObjectValue(string key)
		{
			if (passObjects.TryGetValue(key, out Object value))
			{
				passObjects.Remove(key);
				return value;
			}
			return null;
		}

		/// <summary>
		/// Empties only the text; the ready flag and both pass maps keep their contents.
		/// </summary>
		public void Clear()
		{
			respBuilder.Clear();
		}
	}
}
