/*
 * Contract for a recorder that starts, stops and fills a caller-supplied parameter list.
 */
using System.Collections.Generic;	
using com.normenex.taldemex.client.sdk.components.general;

namespace com.normenex.taldemex.client.sdk.components.audiorecord
{
	public interface Recorder
	{
		void record();
		void stop();

        void getParams(ref List<Parameter> parameters);
	}
}
