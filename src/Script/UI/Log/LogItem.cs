/*
 * Shows one backlog entry. Line breaks in the message come from Utility.SetKinsoku, using text
 * settings captured at Awake from the message field's size.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogItem : MonoBehaviour
{
	public Text nameText;
	public Text messageText;

	TextGenerationSettings tgs;
	RenderTexture renderTexture;

	void Awake ()
	{
		tgs = messageText.GetGenerationSettings (messageText.rectTransform.rect.size);
		// With wrapping on and vertical overflow allowed, lines break only by width and the text
		// can grow past the field's height.
		tgs.horizontalOverflow = HorizontalWrapMode.Wrap;
		tgs.verticalOverflow = VerticalWrapMode.Overflow;
	}

	public void UpdateItem (MessageData messageData)
	{
		// A null entry clears both texts, so a recycled row shows as blank.
		if (messageData == null) {
			nameText.text = string.Empty;
			messageText.text = string.Empty;
		} else {
			nameText.text = messageData.name;
			messageText.text = Utility.SetKinsoku (messageData.message, tgs);
		}
	}
}
