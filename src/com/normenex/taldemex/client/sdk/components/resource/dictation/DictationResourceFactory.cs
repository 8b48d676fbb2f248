/*
 * Checks the arguments for a new dictation resource and builds the implementation object that
 * carries out the requests. A null manager or listener throws NullReferenceException. A null
 * parameter list is allowed, but a list holding any array-typed parameter is rejected.
 */
using System;
using System.Collections.Generic;

using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.dictation;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.common.recognition;
namespace com.normenex.taldemex.client.sdk.components.resource.dictation
{
    public class DictationResourceFactory 
    {
        /// <summary>
        /// The private constructor leaves the static method as the only way to use this class.
        /// </summary>
        private DictationResourceFactory()
        {
        }

        public static DictationResource createDictationResource(Manager manager, DictationResourceListener dictationListener, System.Collections.Generic.List<Parameter> parameters, String application)
        {
            if (manager == null)
            {
                throw new System.NullReferenceException("manager can not be null!");
            }

            if (dictationListener == null)
            {
                throw new System.NullReferenceException("dictationListener can not be null!");
            }

            if (parameters != null)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    Parameter param = parameters[i];

                    // The long, short, byte and string array types each throw ArgumentException
                    // naming the type, so only scalar-typed parameters reach the resource.
                    if (param.Type == Parameter.TYPE.LONG_ARRAY ||
                        param.Type == Parameter.TYPE.SHORT_ARRAY ||
                        param.Type == Parameter.TYPE.BYTE_ARRAY ||
                        param.Type == Parameter.TYPE.STRING_ARRAY)
                    {
                        throw new ArgumentException("Parameter type: " + param.Type + " not allowed. ");
                    }
                }
            }

            // The cast expects the ManagerImpl class; any other Manager implementation makes the
            // cast throw InvalidCastException.
            return new DictationResourceImpl((ManagerImpl)manager, dictationListener, parameters, application);
        }
    }
}
