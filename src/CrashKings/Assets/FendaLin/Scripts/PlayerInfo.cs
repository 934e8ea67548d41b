/*
 * Holds three per-player flags: boss decided, dead (set by PlayerHP.Die on the local player) and
 * invincible (which makes PlayerHP.Hurt ignore damage).
 */
using UnityEngine;

/// <summary>
/// Player information
/// </summary>
public class PlayerInfo : MonoBehaviour
{
    private bool isBossDetermined = false;
    private bool isDead = false;
    private bool isInvincible = false;

    #region GetterSetter

    public bool IsBossDetermined
    {
        get { return isBossDetermined; }

        set { isBossDetermined = value; }
    }

    public bool IsDead
    {
        get { return isDead; }

        set { isDead = value; }
    }

    public bool IsInvincible
    {
        get { return isInvincible; }

        set { isInvincible = value; }
    }

    #endregion
}
