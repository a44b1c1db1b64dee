using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Talnelio.Common.Security
{
    /// <summary>
    /// Users and groups, keyed by SID, filled from background reads of three sources: Active
    /// Directory, an XML file and the membership providers. Each source reports its end through
    /// its Set method; Wait blocks until all three have.
    /// </summary>
    public class ADSecurityEntityCollectionSync : IEnumerable<KeyValuePair<string, IADSecurityEntity>>, IDisposable
    {
        private readonly Dictionary<string, IADSecurityEntity> entities = new Dictionary<string, IADSecurityEntity>(StringComparer.OrdinalIgnoreCase);
        private readonly object sync = new object();
        private bool activeDirectoryDone;
        private bool xmlDone;
        private bool membershipProvidersDone;
        private bool started;

        /// <summary>
        /// True from Start until Reset while any source has not reported its end.
        /// </summary>
        public bool IsActive
        {
            get
            {
                lock (this.sync)
                {
                    return this.started && !this.AllDone;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (this.sync)
                {
                    return this.entities.Count;
                }
            }
        }

        private bool AllDone
        {
            get { return this.activeDirectoryDone && this.xmlDone && this.membershipProvidersDone; }
        }

        public void Start()
        {
            lock (this.sync)
            {
                this.started = true;
            }
        }

        /// <summary>
        /// Adds the entity unless one with the same SID is already there.
        /// </summary>
        public void Add(IADSecurityEntity entity)
        {
            this.AddRange(new[] { entity }, false);
        }

        public void AddRange(IEnumerable<IADSecurityEntity> range)
        {
            this.AddRange(range, false);
        }

        /// <summary>
        /// Adds the entities; with replaceExisting an entity replaces the one of the same SID,
        /// otherwise the one already there is kept.
        /// </summary>
        public void AddRange(IEnumerable<IADSecurityEntity> range, bool replaceExisting)
        {
            lock (this.sync)
            {
                foreach (IADSecurityEntity entity in range)
                {
                    if (entity == null)
                    {
                        continue;
                    }

                    string key = entity.Sid ?? entity.Name ?? string.Empty;
                    if (replaceExisting || !this.entities.ContainsKey(key))
                    {
                        this.entities[key] = entity;
                    }
                }
            }
        }

        public void Clear()
        {
            lock (this.sync)
            {
                this.entities.Clear();
            }
        }

        public void SetActiveDirectory()
        {
            this.SetDone(ref this.activeDirectoryDone);
        }

        public void SetXml()
        {
            this.SetDone(ref this.xmlDone);
        }

        public void SetMembershipProviders()
        {
            this.SetDone(ref this.membershipProvidersDone);
        }

        private void SetDone(ref bool flag)
        {
            lock (this.sync)
            {
                flag = true;
                Monitor.PulseAll(this.sync);
            }
        }

        /// <summary>
        /// Blocks until every source has reported its end.
        /// </summary>
        public void Wait()
        {
            lock (this.sync)
            {
                while (!this.AllDone)
                {
                    Monitor.Wait(this.sync);
                }
            }
        }

        /// <summary>
        /// Ends the current read: the entities stay, the sources are expected anew.
        /// </summary>
        public void Reset()
        {
            lock (this.sync)
            {
                this.started = false;
                this.activeDirectoryDone = false;
                this.xmlDone = false;
                this.membershipProvidersDone = false;
            }
        }

        public IEnumerator<KeyValuePair<string, IADSecurityEntity>> GetEnumerator()
        {
            List<KeyValuePair<string, IADSecurityEntity>> copy;
            lock (this.sync)
            {
                copy = new List<KeyValuePair<string, IADSecurityEntity>>(this.entities);
            }
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
            lock (this.sync)
            {
                this.entities.Clear();
                this.activeDirectoryDone = this.xmlDone = this.membershipProvidersDone = true;
                Monitor.PulseAll(this.sync);
            }
        }
    }
}
