/*
 * Plain holder that pairs an HTTP response message with its body bytes.
 */
using System.Net.Http;

namespace Millipede.Core
{
	public class HttpQueryResult
	{
		public HttpQueryResult()
		{}

		public HttpResponseMessage response;
		public byte[] bytes;
	}
}
