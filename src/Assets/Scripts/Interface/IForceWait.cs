/*
 * Declares a single boolean query that implementers answer about whether a forced wait applies.
 */
using UnityEngine;

public interface IForceWait
{
    bool IsForceWait();
}
