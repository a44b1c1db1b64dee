/*
 * A serializable list of Feature objects with convenience constructors and a filter for features
 * that carry list templates. The filter is a PLINQ query, so it runs lazily and returns matches in
 * no guaranteed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Version=System.Version;

namespace Talnelio.Common.SPS2003Handler
{
    [Serializable]
    public class FeatureCollection : List<Feature>
    {
        public FeatureCollection() { }
        public FeatureCollection(Feature feature)
        {
            // A null argument yields an empty collection instead of a null element.
            if (feature != null)
            {
                Add(feature);
            }
        }
        public FeatureCollection(IEnumerable<Feature> features) : base(features){}
        public FeatureCollection(int capacity) : base(capacity){}

        public IEnumerable<Feature> GetListTemplatesFeatures()
        {
            return this.AsParallel().Where(f => f.FeatureListTemplateHash != null && f.FeatureListTemplateHash.Count > 0);
        }
    }
}
