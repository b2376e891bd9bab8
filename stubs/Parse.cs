// Stand-in for Parse's .NET SDK, which NuGet does not serve: the members that BackendHandler calls, speaking
// Parse's REST API to a real Parse Server (stubs/parse-server), which does the storing and querying.
// Settings: PARSE_SERVER_URL and PARSE_APP_ID, by default the server that stubs/parse-server starts here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseException : Exception
	{
		public int Code;
		public ParseException(int code, string message) : base(message) { Code = code; }
	}

	static class ParseClient
	{
		static readonly HttpClient http = new HttpClient();

		internal static async Task<Dictionary<string, object>> Request(HttpMethod method, string path, object body = null)
		{
			var request = new HttpRequestMessage(method, (Environment.GetEnvironmentVariable("PARSE_SERVER_URL") ?? "http://127.0.0.1:1337/parse") + path);
			request.Headers.Add("X-Parse-Application-Id", Environment.GetEnvironmentVariable("PARSE_APP_ID") ?? "ballgame");
			if (body != null) request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
			var response = await http.SendAsync(request);
			var reply = (Dictionary<string, object>)Value(JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
			if (!response.IsSuccessStatusCode) throw new ParseException(Convert.ToInt32(reply["code"]), (string)reply["error"]);
			return reply;
		}

		/// <summary>JSON as Parse gives it: integers as long, arrays as List&lt;object&gt;, objects as dictionaries.</summary>
		internal static object Value(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Value).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out var l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		internal static object Value(object value) { return Value(JsonSerializer.SerializeToElement(value)); }

		internal static T As<T>(object value) { return value is T t ? t : (T)Convert.ChangeType(value, typeof(T)); }
	}

	public class ParseObject
	{
		readonly string className;
		string objectId;
		readonly Dictionary<string, object> data = new Dictionary<string, object>();
		readonly HashSet<string> changed = new HashSet<string>();

		public ParseObject(string className) { this.className = className; }

		internal ParseObject(string className, Dictionary<string, object> fields) : this(className)
		{
			data = fields;
			objectId = (string)fields["objectId"];
			foreach (var key in new[] { "objectId", "createdAt", "updatedAt" }) data.Remove(key);
		}

		public static ParseQuery<ParseObject> GetQuery(string className) { return new ParseQuery<ParseObject>(className); }

		public object this[string key]
		{
			get { return data[key]; }
			set
			{
				data[key] = ParseClient.Value(value);
				changed.Add(key);
			}
		}

		public T Get<T>(string key) { return ParseClient.As<T>(data[key]); }

		public bool ContainsKey(string key) { return data.ContainsKey(key); }

		public void AddToList(string key, object value) { List(key).Add(ParseClient.Value(value)); }

		public void AddUniqueToList(string key, object value)
		{
			var item = ParseClient.Value(value);
			if (!List(key).Contains(item)) List(key).Add(item);
		}

		// The list is changed here and saved whole: Parse Server on PostgreSQL reorders and drops duplicates on Add.
		List<object> List(string key)
		{
			if (!data.ContainsKey(key)) data[key] = new List<object>();
			changed.Add(key);
			return (List<object>)data[key];
		}

		public async Task SaveAsync()
		{
			var fields = changed.ToDictionary(key => key, key => data[key]);
			var reply = await ParseClient.Request(objectId == null ? HttpMethod.Post : HttpMethod.Put, "/classes/" + className + (objectId == null ? "" : "/" + objectId), fields);
			if (objectId == null) objectId = (string)reply["objectId"];
			changed.ExceptWith(fields.Keys);
		}
	}

	public class ParseQuery<T> where T : ParseObject
	{
		readonly string className;
		readonly Dictionary<string, object> where = new Dictionary<string, object>();
		string order;
		int limit = -1;

		public ParseQuery(string className) { this.className = className; }

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			where[key] = value;
			return this;
		}

		public ParseQuery<T> WhereNotEqualTo(string key, object value)
		{
			where[key] = new Dictionary<string, object> { { "$ne", value } };
			return this;
		}

		public ParseQuery<T> OrderByDescending(string key)
		{
			order = "-" + key;
			return this;
		}

		public ParseQuery<T> Limit(int count)
		{
			limit = count;
			return this;
		}

		public async Task<IEnumerable<T>> FindAsync()
		{
			var query = "?where=" + Uri.EscapeDataString(JsonSerializer.Serialize(where)) + (order == null ? "" : "&order=" + order) + (limit < 0 ? "" : "&limit=" + limit);
			var reply = await ParseClient.Request(HttpMethod.Get, "/classes/" + className + query);
			return ((List<object>)reply["results"]).Select(row => (T)new ParseObject(className, (Dictionary<string, object>)row)).ToList();
		}
	}

	public static class ParseCloud
	{
		public static async Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			var reply = await ParseClient.Request(HttpMethod.Post, "/functions/" + name, parameters);
			return ParseClient.As<T>(reply["result"]);
		}
	}
}
