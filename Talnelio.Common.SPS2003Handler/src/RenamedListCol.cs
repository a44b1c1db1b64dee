/*
 * Data holder recording a column's old and new names and its list.
 */
namespace Talnelio.Common.SPS2003Handler
{
   public class RenamedListCol
   {
      public string OldName { get; set; }
      public string NewName { get; set; }
      public string ListName { get; set; }
   }
}
