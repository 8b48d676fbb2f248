using System;
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.recognition;
using com.normenex.taldemex.client.sdk.components.general;

namespace com.normenex.taldemex.client.sdk.components.resource.recognition
{
    /// <summary>
    /// RecognitionResource factory
    /// </summary>
    public class RecognitionResourceFactory
    {
        /// <summary>
        /// Private, so the class is only used through its static factory method.
        /// </summary>
        private RecognitionResourceFactory() { }

        /// <summary>
        ///  create a recognition resource
        ///  
        /// </summary>
        /// <param name="manager">the resource manager</param>
        /// <param name="recognitionListener">resource event listener</param>
        /// <param name="parameters">a list of resource parameters. You can set the resource parameters here or you can set them before using the resource 
        /// from the Resource class  </param>
        /// <param name="application">optional. an application handle. Set this if you wish that this resource's stq be canceled when
        /// the application handle is cancled</param>
        /// <returns>a recognition resource instance</returns>
        public static RecognitionResource createRecognitionResource(Manager manager, RecognitionResourceListener recognitionListener, List<Parameter> parameters, String application)
        {
            // Manager and listener are both required; a null one throws NullReferenceException
            // before anything is created.
            if (manager == null)
            {
                throw new NullReferenceException("manager can not be null!");
            }
            if (recognitionListener == null)
            {
                throw new NullReferenceException("recognitionListener can not be null!");
            }
            // A null list is passed through. Otherwise the first entry of a refused type throws
            // ArgumentException and no resource is built.
            if (parameters != null)
            {
                for (int i =0; i < parameters.Count; i++)
                {
                    Parameter p = parameters[i];
                    // Server, email, plain value and event types are refused here. This set
                    // differs from the one the NMAS factory refuses.
                    if (p.Type == Parameter.TYPE.SERVER_FEATURE || p.Type == Parameter.TYPE.PARAMETER_EMAIL || p.Type == Parameter.TYPE.SERVER_CONFIG || p.Type == Parameter.TYPE.INTEGER || p.Type == Parameter.TYPE.BOOLEAN || p.Type == Parameter.TYPE.STRING || p.Type == Parameter.TYPE.EVENT || p.Type == Parameter.TYPE.SERVER_USER)
                    {
                        throw new ArgumentException("Parameter type: " + p.Type + " not allowed. ");
                    }
                }
            }
            // Only a ManagerImpl manager works; other implementations fail on this cast.
            return new RecognitionResourceImpl((impl.common.ManagerImpl)manager, recognitionListener, parameters, application);
        }
    }
}
