/*
 * Callback contract: one notification after items are set up, then per-item updates with their
 * GameObject.
 */
using UnityEngine;

public interface IInfiniteScrollSetup
{
    void OnPostSetupItems();

    void OnUpdateItem(int itemCount, GameObject obj);
}
