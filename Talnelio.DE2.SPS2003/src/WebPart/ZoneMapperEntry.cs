/*
 * One zone mapping rule: a source and a target property condition, plus the zone pairs to use when
 * both hold. The constructor creates empty conditions so readers can fill their fields directly.
 * ZonePairs returns the live list, so adding through it skips AddPair's null check.
 */
namespace Talnelio.DE2.SPS2003.WebPart {
    using System;
    using System.Collections.Generic;

    public class ZoneMapperEntry {
        private readonly List<ZonePair> _zonePairs;

        public ZoneMapperEntry() {
            this._zonePairs = new List<ZonePair>();
            this.SourceProperty = new PropertyValuePair();
            this.TargetProperty = new PropertyValuePair();
        }

        public PropertyValuePair SourceProperty { get; set; }

        public PropertyValuePair TargetProperty { get; set; }

        public List<ZonePair> ZonePairs {
            get { return this._zonePairs; }
        }

        public void AddPair(ZonePair zonePair) {
            if(zonePair == null) {
                throw new ArgumentNullException("zonePair", "'zonePair' cannot be null");
            }
            this._zonePairs.Add(zonePair);
        }
    }
}
