/*
 * One version entry: who made it, when, its number and its content.
 */
using System;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class R_Version
	{
		public R_User by { get; set; }
		/// <summary>
		/// Nullable, so a version without a time holds null.
		/// </summary>
		public DateTime? when { get; set; }
		public int number { get; set; }
		public R_RemoteAttachment content { get; set; }
	}
}
