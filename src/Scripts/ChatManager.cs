using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps chat items stacked in a content rect. It scrolls to a new item only when the view was
/// already at the bottom, and it blocks sending for interval seconds after each message.
/// </summary>
public class ChatManager : MonoBehaviour
{
    public GameObject chatItemInstance;

    public Transform chatViewTrans;
    public Transform chatContentTrans;
    public InputField chatInputField;

    public float interval;
    public float smoothTm;
    public float maxSpeed;
    public float smoothDuration;

    private ZMNetworkManager zmNetworkManager;
    private RectTransform chatContentRectTrans;
    private Vector2 targetPos;
    private Vector2 currentVelocity;
    private LoginUIManager loginUIManager;

    private float timer;
    private float smoothTimer;

    void Start()
    {
        chatContentRectTrans = chatContentTrans as RectTransform;
        targetPos = Vector2.zero;

        loginUIManager = GetComponent<LoginUIManager>();
        // Starting both timers at their limits leaves the input enabled and no scroll running on
        // the first frame.
        timer = interval;
        smoothTimer = smoothDuration;

        zmNetworkManager = loginUIManager.ZMNetworkManager;
    }

    void Update()
    {
        timer += Time.deltaTime;
        smoothTimer += Time.deltaTime;

        if (smoothTimer < smoothDuration)
            chatContentRectTrans.anchoredPosition = Vector2.SmoothDamp(chatContentRectTrans.anchoredPosition, targetPos, ref currentVelocity, smoothTm, maxSpeed, Time.deltaTime);
        else if (currentVelocity != Vector2.zero)
            currentVelocity = Vector2.zero;

        // The field stays disabled until interval seconds have passed since the last send.
        if (timer < interval && chatInputField.enabled)
            chatInputField.enabled = false;
        else if (timer >= interval && !chatInputField.enabled)
            chatInputField.enabled = true;
    }

    public void OnChatEndEdit(string str)
    {
        // Empty submissions neither send nor restart the cooldown.
        if (string.IsNullOrEmpty(str)) return;

        timer = 0.0f;

        if (zmNetworkManager != null)
            zmNetworkManager.SendChat(str);
        
        chatInputField.text = string.Empty;
    }

    public void SetChat(string str, bool isMine)
    {
        GameObject go = Instantiate(chatItemInstance, chatContentTrans);
        if (go != null)
        {
            ChatItem chatItem = go.GetComponent<ChatItem>();
            chatItem.SetChatItem(str, isMine);
        }

        // Measuring from the target of a scroll in progress keeps a burst of messages from losing
        // height mid-scroll.
        Vector2 contentPos = smoothTimer < smoothDuration ? targetPos : chatContentRectTrans.anchoredPosition; //where a smooth scroll in progress ends
        // This is the view height left empty below the content, never negative. With view 400,
        // content 300 and y 0, 100 is left.
        float difContentHeight = Mathf.Round(Mathf.Clamp(contentPos.y + (chatViewTrans as RectTransform).sizeDelta.y - chatContentRectTrans.sizeDelta.y, 0.0f, float.MaxValue));
        bool isLastBottom = Mathf.Abs((contentPos.y + (chatViewTrans as RectTransform).sizeDelta.y) - chatContentRectTrans.sizeDelta.y) < 1.0f || (chatViewTrans as RectTransform).sizeDelta.y >= chatContentRectTrans.sizeDelta.y;
        // Only the part of the new item that the free space cannot hold needs scrolling. A
        // 120-high item in that 100 gives 20.
        float dif = Mathf.Clamp((go.transform as RectTransform).sizeDelta.y - difContentHeight, 0.0f, float.MaxValue);

        if (dif > 0.0f)
        {
            if (isLastBottom)
            {
                targetPos = contentPos;
                targetPos.y += dif;
                smoothTimer = 0.0f;
            }
        }
        // The content grows after the measurements, which were taken against its height before
        // this item.
        chatContentRectTrans.sizeDelta += new Vector2(0, (go.transform as RectTransform).sizeDelta.y);
    }
}
