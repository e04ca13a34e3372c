/*
 * Shows a speaker name and a message in a UI text box, revealing the message one tag-free
 * character at a time and optionally scaling the box in a short spring pulse. SetMessage,
 * AddMessage, ClearMessage and Load all go through UpdateMessage, which breaks lines, strips tags
 * and resets the reveal counter. Update then advances that counter by elapsed time and hands a
 * tag-adjusted count to the effect component. OnPressNext first finishes any unfinished reveal and
 * pulse, and returns true only once nothing was left to skip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Linq;
using System.IO;
using UnityEngine.Events;

public class MessageWindow : MonoBehaviour, ISkippableWait
{
    public Text nameText;
    public Text messageText;
    public MessageWindowEffect messageEffect;

    /// <summary>
    /// Built in Start from the message rect's size with wrapping and vertical overflow, then used
    /// by Utility.SetKinsoku for every layout, so messages set before Start are laid out with
    /// default settings.
    /// </summary>
    private TextGenerationSettings tgs;

    /// <summary>
    /// WindowをShakeさせるための情報
    /// </summary>
    public ShakeObject shakeObject;

    /// <summary>
    /// 現在表示しているメッセージデータ
    /// </summary>
    private MessageData currentMessageData;
    /// <summary>
    /// メッセージデータの現在値
    /// </summary>
    public MessageData CurrentMessageData { get { return currentMessageData; } }
    /// <summary>
    /// 表示中のメッセージ
    /// </summary>
    private string currentMessage = string.Empty;
    /// <summary>
    /// 表示中のメッセージ
    /// </summary>
    private string currentMessageNoTags = string.Empty;
    /// <summary>
    /// Tagリスト
    /// </summary>
    private Utility.Tag[] currentTags;
    /// <summary>
    /// メッセージの長さ
    /// </summary>
    private int charLength = 0;
    /// <summary>
    /// メッセージの表示数
    /// </summary>
    private int dispCharCount = 0;
    public float textSpeedMax = 0.5f; //1文字表示する最長時間
    public float textSpeedMin = 0.0f; //1文字表示する最短時間

    /// <summary>
    /// 表示文字の次まで進めた残り秒数
    /// </summary>
    private float intervalCount = 0;

    /// <summary>
    /// 通常の文字表示が終わったかどうか
    /// </summary>
    public bool isCompleteDisplayText { get; private set; }

    /// <summary>
    /// オートモード
    /// </summary>
    public bool isAuto;

    /// <summary>
    /// 背景
    /// </summary>
    public Image bg;

    /// <summary>
    /// 通常の文字色
    /// </summary>
    private Color defaultColor;
    /// <summary>
    /// 既読の文字色
    /// </summary>
    private Color alreadyReadColor;

    /// <summary>
    /// 文字表示が終わった時に呼ばれるイベント
    /// </summary>
    public UnityEvent onCompleteDisplayText;

    private void Start()
    {
        tgs = messageText.GetGenerationSettings(messageText.rectTransform.rect.size);
        tgs.horizontalOverflow = HorizontalWrapMode.Wrap;  // 折り返す
        tgs.verticalOverflow = VerticalWrapMode.Overflow;  // はみ出しを許す

        // Captured before any already-read color is applied, so SetMessage can switch back to it
        // for unread messages.
        defaultColor = messageText.color;

        // ClearMessage runs first so currentMessageData holds a fresh MessageData before
        // ApplyConfigData reads its alreadyRead flag.
        ClearMessage();
        ApplyConfigData();
    }

    /// <summary>
    /// Box alpha is 1 minus the configured transparency, e.g. 0.25 gives 0.75; the text color
    /// changes only when the current message is already read.
    /// </summary>
    public void ApplyConfigData()
    {
        //背景色に反映
        bg.color = Utility.Alpha(bg.color, 1.0f - ConfigManager.Instance.textBoxTransparency);

        //既読色設定
        alreadyReadColor = ConfigManager.Instance.alreadyReadColor;
        if (currentMessageData.alreadyRead)
        {
            messageText.color = alreadyReadColor;
        }
    }

    /// <summary>
    /// メッセージの表示を進める
    /// </summary>
    private void Update()
    {
        if (!isCompleteDisplayText)
        {
            bool isRefresh = false;
            intervalCount += Time.deltaTime;

            float speed = ConfigManager.Instance.GetMessageSpeed(isAuto);
            // Maps speed to a per-character delay: speed 1 gives textSpeedMin and speed 0 gives
            // textSpeedMax; with the defaults 0.5 and 0, speed 0.6 gives 0.4 * 0.5 = 0.2 seconds.
            float minDisplaySpeed = (1.0f - speed) * (textSpeedMax - textSpeedMin) + textSpeedMin;

            // Reveals several characters in one frame when the frame outlasts the delay, keeping
            // leftover time for the next frame; with a delay of 0 the rest of the message appears
            // in the first frame with positive deltaTime.
            while (!isCompleteDisplayText && intervalCount > minDisplaySpeed)
            {
                isRefresh = true;
                intervalCount -= minDisplaySpeed;
                dispCharCount++;
                isCompleteDisplayText = dispCharCount >= currentMessageNoTags.Length;
            }

            if (isRefresh)
            {
                // The counter covers tag-free text, so each tag whose idx is below it adds its
                // count: a tag at idx 2 with count 7 and 5 revealed characters gives 12.
                messageEffect.dispCharCount = dispCharCount + currentTags.Where((tag) => tag.idx < dispCharCount).Sum((tag) => tag.count);

                messageText.SetAllDirty();
                if (isCompleteDisplayText)
                {
                    onCompleteDisplayText.Invoke();
                }
            }
        }
    }

    public void SetMessage(MessageData messageData)
    {
        currentMessageData = messageData;
        if (currentMessageData.alreadyRead)
        {
            messageText.color = alreadyReadColor;
        }
        else
        {
            messageText.color = defaultColor;
        }

        nameText.text = currentMessageData.name;
        UpdateMessage(0);
    }

    /// <summary>
    /// Continues the reveal from the old tag-free length, so text already shown stays visible while
    /// only the appended part animates.
    /// </summary>
    public void AddMessage(string message)
    {
        int startCharacter = currentMessageNoTags.Length;
        currentMessageData.message = currentMessageData.message + message;
        UpdateMessage(startCharacter);
    }

    public void ClearMessage()
    {
        currentMessageData = new MessageData();
        UpdateMessage(0);
    }

    private void UpdateMessage(int offset)
    {
        currentMessage = Utility.SetKinsoku(currentMessageData.message, tgs);
        currentMessageNoTags = Utility.NoTags(currentMessage, out currentTags);

        dispCharCount = offset;
        intervalCount = 0.0f;
        charLength = currentMessageNoTags.Length;
        // Even an empty message starts incomplete; the next Update step past the delay marks it
        // complete and fires onCompleteDisplayText.
        isCompleteDisplayText = false;

        messageText.text = currentMessage;

        messageEffect.dispCharCount = dispCharCount + currentTags.Where((tag) => tag.idx < dispCharCount).Sum((tag) => tag.count);
        messageText.SetAllDirty();
    }

    public RectTransform messageArea;
    Coroutine springCoroutine;

    /// <summary>
    /// Magnification is a percentage and count is milliseconds, e.g. 150 and 400 give a peak scale
    /// of 1.5 over 0.4 seconds; a running pulse is stopped first so only one coroutine writes the
    /// scale.
    /// </summary>
    public void SpringText(int magnification, int count)
    {
        if (springCoroutine != null)
        {
            StopCoroutine(springCoroutine);
        }
        springCoroutine = StartCoroutine(SpringTextCoroutine(magnification / 100.0f, count / 1000.0f));
    }

    private IEnumerator SpringTextCoroutine(float magnification, float count)
    {
        float time = Time.time;
        while(time + count > Time.time)
        {
            float t = (Time.time - time) / count;
            // Half a sine period: at t = 0.5 with magnification 1.5, s is 0.5 and the scale is
            // 1.5, returning toward 1 as t nears 1.
            float s = (magnification - 1.0f) * Mathf.Sin(180.0f * t * Mathf.Deg2Rad);
            messageArea.localScale = Vector3.one * (s + 1.0f);
            yield return null;
        }
        // The last frame's t stays below 1, so the scale is set to exactly 1; clearing the handle
        // ends the pulse for IsSkippableWait.
        messageArea.localScale = Vector3.one;
        springCoroutine = null;
    }

    public bool IsSkippableWait()
    {
        return !isCompleteDisplayText || springCoroutine != null;
    }

    public bool OnPressNext()
    {
        if (IsSkippableWait())
        {
            //通常処理なら文字列を全表示
            bool wasCompleteDisplayText = isCompleteDisplayText;
            // The event fires only if the reveal was unfinished, so a press during just the pulse
            // does not raise it a second time.
            isCompleteDisplayText = true;
            messageEffect.dispCharCount = -1;
            messageText.SetAllDirty();
            if (!wasCompleteDisplayText)
            {
			onCompleteDisplayText.Invoke();
            }

            if (springCoroutine != null)
            {
                StopCoroutine(springCoroutine);
                messageArea.localScale = Vector3.one;
                springCoroutine = null;
            }
            // False means the press was used to finish the reveal or pulse; true tells the caller
            // nothing was left to skip.
            return false;
        }
        return true;
    }

    public void Save(BinaryWriter bw)
    {
        currentMessageData.Save(bw);
    }

    public void Load(BinaryReader br)
    {
        currentMessageData = new MessageData();
        currentMessageData.Load(br);
        // Going through SetMessage restores the name, the read color, and a reveal starting from
        // the first character.
        SetMessage(CurrentMessageData);
    }
}
