/*
 * Returns this object to a PoolingManager, or destroys it when none is set, either after duration
 * seconds or at once. SetRecycle(pm) with a duration of 0 or less only stores the manager and
 * schedules nothing.
 */
using UnityEngine;

public class Recycle : MonoBehaviour {
    private PoolingManager poolingManager;
    public float duration;

    public void SetRecycle(PoolingManager pm) {
        poolingManager = pm;
        if (duration > 0.0f) {
            if (IsInvoking("DoRecycle")) {
                CancelInvoke("DoRecycle");
            }
            Invoke("DoRecycle", duration);
        }
    }//SetRecycle

    /// <summary>
    /// Cancels any pending timed return, so the object is not recycled twice.
    /// </summary>
    public void SetRecycle() { //nonpooled object (destroy)
        if (IsInvoking("DoRecycle")) {
            CancelInvoke("DoRecycle");
        }
        DoRecycle();
    }//SetRecycle

    void DoRecycle() {
        if (poolingManager != null) poolingManager.DestroyPM(gameObject);
        else Destroy(gameObject);
    }//DoRecycle
}//Recycle
