/*
 * Comment body that carries its text under the view representation.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class CommentBody
	{
		public Content view { get; set; }
	}
}
