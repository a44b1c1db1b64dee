/*
 * Writes the global ACL to a caller-named file and enumerates security entities and roles.
 */
using System.Collections.Generic;

namespace Talnelio.Common.EcmExporter.Interfaces
{
    public interface ISecurityExporter
    {
        void ExportGlobalAcl(string filename);

        // Read Entities
        IEnumerable<SecurityEntity> GetAllSecurityEntities();
        // Read Roles
        IEnumerable<Role> GetAllRoles();

    }
}
