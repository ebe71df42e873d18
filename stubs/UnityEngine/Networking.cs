// Stand-in for the Unity engine API: UnityEngine.Networking.UnityWebRequest (GET only), real HTTP in the background.
using System.Net.Http;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] bytes = new byte[0];
		public byte[] data => bytes;
	}

	public class UnityWebRequest
	{
		readonly string url;
		HttpCall call;
		readonly DownloadHandler handler = new DownloadHandler();

		UnityWebRequest(string url) { this.url = url; }
		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

		public AsyncOperation Send()
		{
			call = new HttpCall(new HttpRequestMessage(HttpMethod.Get, url));
			return new Operation(this);
		}

		// As in Unity, only a failed connection is an error; HTTP error statuses are not.
		public bool isError => call != null && call.isDone && call.networkError != null;
		public DownloadHandler downloadHandler { get { if (call != null && call.isDone) handler.bytes = call.body; return handler; } }
		public ulong downloadedBytes => (ulong)downloadHandler.data.Length;

		class Operation : AsyncOperation
		{
			readonly UnityWebRequest request;
			public Operation(UnityWebRequest request) { this.request = request; }
			public override bool isDone => request.call.isDone;
		}
	}
}
