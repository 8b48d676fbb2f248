/*
 * Completion causes backed by short and numbered from zero, so SUCCESS is 0.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.tts
{
	public enum COMPLETION_CAUSE : short
	{
		SUCCESS,
		BARGEIN,
		PARSE_FAILURE,
		URI_FAILURE,
		TTS_ERROR,
		LANGUAGE_UNSUPPORTED,
		LEXICON_LOAD_FAILURE,
		CANCELLED
	}
}
