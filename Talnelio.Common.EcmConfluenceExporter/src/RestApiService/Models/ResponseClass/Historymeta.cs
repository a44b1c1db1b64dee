/*
 * History metadata: latest flag, creator and creation date.
 */
using Newtonsoft.Json;
using System;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class Historymeta
	{
		public bool latest { get; set; }
		public R_User createdBy { get; set; }
		/// <summary>
		/// Not nullable, so a missing date reads as default(DateTime).
		/// </summary>
		public DateTime createdDate { get; set; }
	}
}
