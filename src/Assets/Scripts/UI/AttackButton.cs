/*
 * Button that tells the local player's PlayerAttack, every frame, whether it has been held for at
 * least pressThreshold seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttackButton : Button {
    private PlayerAttack localPlayerAttack;
    private float timer;
    public float pressThreshold = 0.2f;

    protected override void Start() {
        base.Start();
        timer = 0f;
    }

    void Update() {
        // Releasing resets the timer. With a threshold of 0.2, the signal turns true from the
        // frame on which continuous holding reaches 0.2 s.
        if (IsPressed()) {
            timer += Time.deltaTime;
        } else {
            timer = 0f;
        }

        if (localPlayerAttack != null) {
            localPlayerAttack.OnAttackBtnPress(timer >= pressThreshold);
        }
    }

    /// <summary>
    /// Nothing is reported until this is called.
    /// </summary>
    public void SetLocalPlayerAttack(GameObject go) {
        localPlayerAttack = go.GetComponent<PlayerAttack>();
    }
}//AttackButton
