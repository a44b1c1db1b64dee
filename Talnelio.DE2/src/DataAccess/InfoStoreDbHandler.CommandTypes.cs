using System;
using System.Collections.Generic;
using System.Reflection;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.DataAccess
{
    public abstract partial class InfoStoreDbHandler
    {
        private Dictionary<string, Type> _commandTypesByName;

        /// <summary>
        /// The command class a stored row names (rows keep the class's short name). The classes are
        /// looked for in the assemblies of this handler and of its base classes.
        /// </summary>
        protected virtual Type GetCommandType(string commandTypeName)
        {
            if (_commandTypesByName == null)
            {
                var byName = new Dictionary<string, Type>();
                var scanned = new HashSet<Assembly>();
                for (Type t = GetType(); t != null; t = t.BaseType)
                {
                    if (!scanned.Add(t.Assembly))
                        continue;

                    Type[] types;
                    try
                    {
                        types = t.Assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types;
                    }

                    foreach (Type candidate in types)
                    {
                        if (candidate != null && candidate.IsSubclassOf(typeof(Command)))
                            byName[candidate.Name] = candidate;
                    }
                }
                _commandTypesByName = byName;
            }

            Type commandType;
            if (!_commandTypesByName.TryGetValue(commandTypeName, out commandType))
                throw new ArgumentException("Unknown command type: " + commandTypeName, "commandTypeName");
            return commandType;
        }
    }
}
