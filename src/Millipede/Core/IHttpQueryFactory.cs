/*
 * Contract for asynchronous HTTP GET and POST requests that each yield an HttpQueryResult.
 */
using System.Threading.Tasks;

namespace Millipede.Core
{
	public interface IHttpQueryFactory
	{
		Task<HttpQueryResult> Get(string url);

		Task<HttpQueryResult> Post(string url, string content);
	}
}
