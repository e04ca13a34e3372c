/*
 * Two boolean callbacks: whether the wait is skippable, and the result of handling a next press.
 */
using UnityEngine;

public interface ISkippableWait
{
    bool IsSkippableWait();

    bool OnPressNext();
}
