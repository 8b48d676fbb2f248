/*
 * Bundles a list of Alternative objects with the begin and end selection indices they apply to;
 * the values are stored as given and never checked against each other.
 */
using System.Collections.Generic;
using com.normenex.taldemex.client.util.dictationresult;


namespace com.normenex.taldemex.client.util.impl.dictationresult {
	public class AlternativesImpl : Alternatives {
        private int beginIndexSelection;
        private int endIndexSelection;
		private List<Alternative> alternatives;
        public AlternativesImpl(int beginIndexSelection, int endIndexSelection, List<Alternative> alternatives)
        {
            this.beginIndexSelection = beginIndexSelection;
            this.endIndexSelection = endIndexSelection;
            this.alternatives = alternatives;
        }

        public virtual int BeginIndexSelection
        {
            get
            {
                return beginIndexSelection;
            }
        }

        public virtual int EndIndexSelection{
			get {
				return endIndexSelection;
			}
		}
		
		public virtual Alternative getAlternativeAt(int index) {
			// An out-of-range index throws ArgumentOutOfRangeException from List indexing; the
			// list is the caller's own instance.
			return alternatives[index];
		}
		
		public virtual int size() {
			return alternatives.Count;
		}
	}
}
