/*
 * Data holder that pairs a property name with its display name.
 */
namespace Talnelio.Common.SPS2003Handler {
   public class PropsToAddedByProperyMapping {
      public string PropName;
      public string PropDisplayName;
   }
}
