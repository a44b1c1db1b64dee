/*
 * Reads one space by key through ApiHelper.Connect. GetSpaceWithPermission calls GetSpace with
 * permissions expanded.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.RestApi;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Space
{
	public class ConfluenceSpaceApi
	{
		private const string _mGetSpaceApi = "/rest/api/space/{0}";

		public static ConfluenceSpace GetSpace(string spaceKey, IDictionary<string, string> getParams = null)
		{
			// A null, empty or blank key returns null with no request made.
			if (string.IsNullOrWhiteSpace(spaceKey))
				return null;
			// For example, key "DOC" gives "/rest/api/space/DOC".
			var getSpaceApi = string.Format(_mGetSpaceApi, spaceKey);

			// Null parameters become an empty dictionary, and "?" is always appended before the
			// output of ToParams.
			return  ApiHelper.Connect<ConfluenceSpace>(string.Format("{0}?{1}", getSpaceApi, ApiHelper.ToParams(getParams ?? new Dictionary<string, string>())), true);
		}

		public static ConfluenceSpace GetSpaceWithPermission(string spaceKey)
		{
			// Asks for the permissions array to be included in the result.
			var getparams = new Dictionary<string, string>()
			{
				{"expand", "permissions"}
			};
			return GetSpace(spaceKey, getparams);
		}
	}
}
