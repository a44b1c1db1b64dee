/*
 * Groups added security entities into buckets under a string key, and yields the bucket whose key
 * equals a queried entity's lowercased name. AddEntity normally keys by ToString. A name that
 * starts with "USR|" and has three '|'-separated parts is instead keyed by its third part, cut at
 * the first '@' and lowercased. Entities with the same key share one collection, so later ones are
 * appended.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.Security.EntityMappings
{
    public class SuggestorByUserName : IEntityMappingSuggestor
    {
        private int priority;
        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        private readonly Dictionary<string, SecurityEntityCollection> entityBuckets = new Dictionary<string, SecurityEntityCollection>();
        
        public SuggestorByUserName()
        {
            Priority = 11;
        }

        public string Title
        {
            get { return "Users By Similar Name"; }
        }

        public string Name
        {
            get { return "UsersBySimilarName"; }
        }

        public void AddEntity(SecurityEntity entity)
        {
            string key = entity.ToString();
            if(entity.Name != null && entity.Name.StartsWith("USR|"))
            {
                string[] nameParts = entity.Name.Split('|');
                if (nameParts.Length == 3)
                {
                    // For example, "USR|a|Ab@c" splits into three parts and gives the key "ab"; a
                    // third part with no '@' is kept whole.
                    key = nameParts[2].Split('@')[0].ToLower();
                }
            }

            if (!this.entityBuckets.ContainsKey(key))
            {
                this.entityBuckets[key] = new SecurityEntityCollection(1);
            }
            this.entityBuckets[key].Add(entity);
        }

        public IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity)
        { 
            // A null name, or a name with no matching bucket, yields an empty sequence.
            if (entity.Name != null && this.entityBuckets.TryGetValue(entity.Name.ToLower(), out var values))
            {
                foreach (SecurityEntity se in values)
                {
                    yield return se;
                }
            } 
        }
    }
}
