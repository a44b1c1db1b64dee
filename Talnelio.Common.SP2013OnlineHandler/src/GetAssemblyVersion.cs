/*
 * Holds the four numeric parts of a version, each a settable integer.
 */
namespace Talnelio.Common.SP2013OnlineHandler
{
   public class GetAssemblyVersion
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }

        public int Revision { get; set; }
    }
}
