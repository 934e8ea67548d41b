/*
 * Fills a chat entry and sizes its RectTransform from the text's preferred width, estimating the
 * line count from the layout element's preferred width.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatItem : MonoBehaviour {
    public Text text;
    public LayoutElement layoutElement;
    public float limitWidth;
    public float limitHeight;
    public float widthOffset;

    public void SetChatItem(string str, bool isMine) {
        // Empty or null text leaves the item unchanged.
        if (string.IsNullOrEmpty(str)) {
            return;
        }

        text.text = str;
        if (isMine) {
            text.fontStyle = FontStyle.Bold;
        }
        // Integer division estimates wrapped lines. For example, a text width of 450 in a layout
        // width of 200 gives 1 + 2 = 3 lines, so the height is 3 * limitHeight.
        int lineCount = text.preferredWidth <= layoutElement.preferredWidth ? 1 : 1 + (int)text.preferredWidth / (int)layoutElement.preferredWidth;
        Vector2 size = Vector2.zero;
        size.Set(Mathf.Clamp(text.preferredWidth + widthOffset, 0, limitWidth), lineCount * limitHeight);
        (transform as RectTransform).sizeDelta = size;
    }//SetChatItem
}//ChatItem
