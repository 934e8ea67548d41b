/*
 * Shows the local player's loaded ammo and the boss's HP every frame, from the PlayerAttack and
 * PlayerHP components it is handed. SetPlayerUI binds the local aircraft to the attack button and
 * the joystick, and it sizes the ammo texts. SetBossUI binds the boss's HP and shows the boss
 * panel. Until each of these is called, its half of Update returns at once and leaves that part of
 * the UI as it is.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public AttackButton attackButton;
    public ScrollCircle joystick;

    [Header("Ammo UI Configs")]
    public Text[] ammoTexts; // one for each loaded ammo slot, in load order

    [Header("Boss UI Configs")]
    public GameObject bossPanel;
    public Text bossHPText;
    public Slider bossHPSlider;

    private PlayerAttack localPlayerAttack;
    private PlayerHP bossHP;

    private int ammoUICount;
    /// <summary>
    /// This is the highest HP seen since SetBossUI and the slider's full value. For a boss bound at
    /// 200 HP and now at 195, the slider shows 195 / 200 = 0.975.
    /// </summary>
    private int bossMaxHP;

    private void Update()
    {
        UpdateAmmoUIs();
        UpdateBossUI();
    }

    private void UpdateAmmoUIs()
    {
        if (localPlayerAttack == null) return;

        for (int i = 0; i < ammoUICount; i++)
        {
            // Slots are numbered from 1, so text i shows slot i + 1. A rank of 0 marks an empty
            // slot and blanks its text.
            localPlayerAttack.GetLoadedAmmoInfo(i + 1, out AmmoType at, out int rank, out _, out int clip, out _);
            ammoTexts[i].text = rank > 0 ? at + " Lv." + rank + " x" + clip : string.Empty;
        }
    }

    private void UpdateBossUI()
    {
        if (bossHP == null) return;

        if (bossMaxHP < bossHP.CurHP)
            bossMaxHP = bossHP.CurHP;

        bossHPText.text = bossHP.CurHP.ToString();
        bossHPSlider.value = bossMaxHP > 0 ? (float)bossHP.CurHP / bossMaxHP : 0.0f;
    }

    public void SetPlayerUI(GameObject go)
    {
        localPlayerAttack = go.GetComponent<PlayerAttack>();

        attackButton.SetLocalPlayerAttack(go);
        if (localPlayerAttack != null)
            attackButton.onClick.AddListener(localPlayerAttack.OnAttackBtnClick);

        joystick.SetLocalPlayerMotion(go);

        ResetAmmoUIs();
    }

    public void ResetAmmoUIs()
    {
        if (localPlayerAttack == null) return;

        // a player loads its particular ammo only, the boss every ammo it holds
        ammoUICount = localPlayerAttack.CompareTag(localPlayerAttack.bossText) ? ammoTexts.Length : Mathf.Min(1, ammoTexts.Length);

        // Every text is cleared and only the first ammoUICount texts stay visible, so a non-boss
        // never shows a second slot.
        for (int i = 0; i < ammoTexts.Length; i++)
        {
            ammoTexts[i].text = string.Empty;
            ammoTexts[i].gameObject.SetActive(i < ammoUICount);
        }
    }

    public void SetBossUI(Transform bossTrans)
    {
        bossHP = bossTrans.GetComponent<PlayerHP>();
        if (bossHP == null) return;

        bossMaxHP = bossHP.CurHP;
        bossPanel.SetActive(true);
    }
}
