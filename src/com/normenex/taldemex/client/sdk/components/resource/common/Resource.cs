/*
 * Resource contract with set and get calls that each take a Parameter list and return a long, plus
 * a release call that takes an int timeout.
 */
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.components.general;

namespace com.normenex.taldemex.client.sdk.components.resource.common
{
    public interface Resource
    {
        long setParams(List<Parameter> parameters);

        long getParams(List<Parameter> parameters);

        void freeResource(int disconnectTimeout);
    }
}
