/*
 * Checks arguments and builds the text-to-speech resource, rejecting parameter types that belong
 * to recording and speech detection.
 */
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.tts;
using System.Collections.Generic;
using System;

namespace com.normenex.taldemex.client.sdk.components.resource.tts
{
	public class TTSResourceFactory
	{
		/// <summary>
		/// The constructor is private, so the class is used only through its static method.
		/// </summary>
		private TTSResourceFactory()
		{
		}

		public static TTSResource createTTSResource(Manager manager, TTSResourceListener ttsListener, List<Parameter> parameters, string application)
		{
			if (manager == null)
			{
				throw new NullReferenceException("manager can not be null!");
			}
			if (ttsListener == null)
			{
				throw new NullReferenceException("ttsListener can not be null!");
			}
			// Null parameters are accepted and passed on. Any listed audio-mode, recording-time or
			// detection parameter throws ArgumentException.
			if (parameters != null)
			{
				for (int i = 0; i < parameters.Count; i++)
				{
					Parameter parameter = parameters[i];
					if (parameter.Type == Parameter.TYPE.AUDIO_MODE || parameter.Type == Parameter.TYPE.AUDIO_MAX_RECORDING_TIME || parameter.Type == Parameter.TYPE.AUDIO_MIN_RECORDING_TIME || parameter.Type == Parameter.TYPE.DETECTION_SILENCE_DURATION || parameter.Type == Parameter.TYPE.DETECTION_SENSITIVITY || parameter.Type == Parameter.TYPE.DETECTION_SPEECH_THRESHOLD || parameter.Type == Parameter.TYPE.DETECTION_START_DELAY || parameter.Type == Parameter.TYPE.DETECTION_NOISE_DURATION)
					{
						throw new ArgumentException("Parameter type: " + parameter.Type + " not allowed. ");
					}
				}
			}
			// The cast throws InvalidCastException for a Manager that is not a ManagerImpl. The
			// new resource starts loading itself from its constructor.
			return new TTSResourceImpl((ManagerImpl)manager, ttsListener, parameters, application);
		}
	}
}
