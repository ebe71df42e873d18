// Stand-in for the Unity engine API: WWW, WWWForm and JsonUtility; WWW does real HTTP with System.Net.Http.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// One HTTP request run in the background; shared by WWW and UnityWebRequest.
	internal sealed class HttpCall
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
		readonly CancellationTokenSource cts = new CancellationTokenSource();
		volatile bool done;
		public bool isDone => done;
		public byte[] body = new byte[0];
		public string error, networkError;
		public readonly Dictionary<string, string> headers = new Dictionary<string, string>();

		public HttpCall(HttpRequestMessage request) { Task.Run(() => Run(request)); }

		async Task Run(HttpRequestMessage request)
		{
			try
			{
				using (var r = await client.SendAsync(request, cts.Token))
				{
					body = await r.Content.ReadAsByteArrayAsync(cts.Token);
					foreach (var h in r.Headers.Concat(r.Content.Headers)) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e) { error = networkError = e.Message; }
			done = true;
		}

		public void Cancel() => cts.Cancel();
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly HttpCall call;

		public WWW(string url) { call = new HttpCall(new HttpRequestMessage(HttpMethod.Get, url)); }
		public WWW(string url, WWWForm form) : this(url, form.data, new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(postData) };
			foreach (var h in headers)
				if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			call = new HttpCall(request);
		}

		public bool isDone => call.isDone;
		public override bool keepWaiting => !call.isDone;
		public string error => call.isDone ? call.error : null;
		public string text => call.isDone ? Encoding.UTF8.GetString(call.body) : "";
		public Dictionary<string, string> responseHeaders => call.isDone ? call.headers : new Dictionary<string, string>();
		public void Dispose() => call.Cancel();

		public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s);
	}

	public class WWWForm
	{
		readonly StringBuilder fields = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (fields.Length > 0) fields.Append('&');
			fields.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value));
		}

		public byte[] data => Encoding.UTF8.GetBytes(fields.ToString());
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions raw = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// Public and [SerializeField] fields; null strings are written as "" like Unity does.
		public static string ToJson(object obj)
		{
			var sb = new StringBuilder("{");
			foreach (var f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (f.IsDefined(typeof(NonSerializedAttribute)) || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
				if (sb.Length > 1) sb.Append(',');
				sb.Append(JsonSerializer.Serialize(f.Name, raw)).Append(':').Append(Value(f.GetValue(obj), f.FieldType));
			}
			return sb.Append('}').ToString();
		}

		/// <summary>
		/// A List or array reaches the last branch and, having no public or SerializeField fields,
		/// is written as {}. Unity's JsonUtility writes lists and arrays as JSON arrays.
		/// </summary>
		static string Value(object v, Type t) =>
			t == typeof(string) ? JsonSerializer.Serialize((string)v ?? "", raw)
			: t == typeof(bool) ? ((bool)v ? "true" : "false")
			: t.IsEnum ? Convert.ToInt64(v).ToString()
			: t.IsPrimitive ? Convert.ToString(v, CultureInfo.InvariantCulture)
			: v == null ? "{}" : ToJson(v);
	}
}
