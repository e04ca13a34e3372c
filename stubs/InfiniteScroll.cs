// Stand-in for InfiniteScroll, a uGUI script that recycles a few list items while a ScrollRect scrolls.
// Compiled with the game's scripts (it calls IInfiniteScrollSetup, which is theirs). It lives on the ScrollRect's
// content: Start makes instantiateItemCount copies of itemBase, hands itself to the IInfiniteScrollSetup above it,
// and ForceUpdate gives each copy the index of the row it shows at the current scroll position.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InfiniteScroll : MonoBehaviour
{
    [System.Serializable]
    public class OnItemPositionChange : UnityEvent<int, GameObject>
    {
    }

    public RectTransform itemBase;
    public int instantiateItemCount = 5;
    public float itemScale = 100;
    public OnItemPositionChange onUpdateItem = new OnItemPositionChange();

    [System.NonSerialized]
    public List<RectTransform> itemList = new List<RectTransform>();

    void Start()
    {
        itemBase.gameObject.SetActive(false);
        for (int i = 0; i < instantiateItemCount; i++)
        {
            var item = Instantiate(itemBase);
            item.SetParent(transform);
            item.name = itemBase.name + i;
            item.gameObject.SetActive(true);
            itemList.Add(item);
        }

        var setup = GetComponentInParent<IInfiniteScrollSetup>();
        if (setup != null)
        {
            setup.OnPostSetupItems();
        }
    }

    public void ForceUpdate()
    {
        var content = transform as RectTransform;
        var viewport = GetComponentInParent<ScrollRect>().viewport;
        int first = Mathf.Max(0, (int)(((content.sizeDelta.y - viewport.sizeDelta.y) / 2 + content.anchoredPosition.y) / itemScale));
        for (int i = 0; i < itemList.Count; i++)
        {
            itemList[i].anchoredPosition = new Vector2(0, content.sizeDelta.y / 2 - (first + i + 0.5f) * itemScale);
            onUpdateItem.Invoke(first + i, itemList[i].gameObject);
        }
    }
}
