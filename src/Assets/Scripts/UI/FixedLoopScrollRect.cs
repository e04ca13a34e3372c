/*
 * Turns a ScrollRect into a looping horizontal pager. Each child of content is a page one viewport
 * wide. UpdatePosition places each page at its signed distance from the current page, so the far
 * pages wrap round to the other side. The drag overrides don't call the base ScrollRect handlers,
 * so only the accumulated x delta moves the pages. On release, ChangeItem wraps the new index,
 * lays the pages out again and reports the index to the action given to SetItemChangedAction.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ページ単位で止まる, 両端がつながった横スクロール.
/// contentの子がページ(0番目がメイン画面). ドラッグを離すと近いページに止まり, 止まったページの番号を通知する.
/// </summary>
public class FixedLoopScrollRect : ScrollRect
{
    /// <summary>
    /// 次のページに進むドラッグ量(ページ幅に対する割合).
    /// </summary>
    public float pageChangeRate = 0.2f;

    private int currentIndex;
    private float dragDistance;
    private Action<int> itemChangedAction;

    private float PageWidth { get { return viewport.rect.width; } }

    private void Start()
    {
        UpdatePosition(0);
    }

    public void SetItemChangedAction(Action<int> action)
    {
        itemChangedAction = action;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        dragDistance = 0;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        dragDistance += eventData.delta.x;
        UpdatePosition(dragDistance);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        int index = currentIndex;
        // With an 800-wide viewport and a rate of 0.2, a drag of -200 passes -160 and goes to the
        // next page, while a drag of +100 stays on the current page; dragging left moves forward.
        if (dragDistance <= -PageWidth * pageChangeRate)
        {
            index++;
        }
        else if (dragDistance >= PageWidth * pageChangeRate)
        {
            index--;
        }
        ChangeItem(index);
    }

    /// <summary>
    /// itemが今のページ(またはその中)にあるかどうか.
    /// </summary>
    public bool IsCurrentItem(RectTransform item)
    {
        return IndexOf(item) == currentIndex;
    }

    /// <summary>
    /// itemのあるページに移る. itemがどのページにもなければfalse.
    /// </summary>
    public bool SetCurrentItem(RectTransform item)
    {
        int index = IndexOf(item);
        if (index < 0)
        {
            return false;
        }
        ChangeItem(index);
        return true;
    }

    private int IndexOf(Transform item)
    {
        for (var t = item; t != null; t = t.parent)
        {
            // Climbs the parents until it reaches the object directly under content, so an item
            // nested inside a page still gives that page's index; it returns -1 if it never
            // reaches content.
            if (t.parent == content)
            {
                for (int i = 0; i < content.childCount; i++)
                {
                    if (content.GetChild(i) == t)
                    {
                        return i;
                    }
                }
            }
        }
        return -1;
    }

    private void ChangeItem(int index)
    {
        int count = content.childCount;
        // Wraps any index into 0..count-1: with 4 pages, -1 becomes 3 and 4 becomes 0.
        currentIndex = (index % count + count) % count;
        UpdatePosition(0);
        if (itemChangedAction != null)
        {
            itemChangedAction(currentIndex);
        }
    }

    // 今のページを中心に, 前後のページを左右に並べる
    private void UpdatePosition(float offset)
    {
        int count = content.childCount;
        for (int i = 0; i < count; i++)
        {
            int d = ((i - currentIndex) % count + count) % count;
            // With 5 pages and page 0 current, page 4 gets d = 4, which is more than 2, so it
            // becomes -1 and sits to the left; with 4 pages, page 2 keeps d = 2 and stays on the
            // right.
            if (d > count / 2)
            {
                d -= count;
            }
            ((RectTransform)content.GetChild(i)).anchoredPosition = new Vector2(d * PageWidth + offset, 0);
        }
    }
}
