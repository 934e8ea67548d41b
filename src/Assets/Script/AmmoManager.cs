/*
 * Holds inspector-edited ammunition data. Each AmmoCfg pairs an AmmoType with an array of
 * AmmoLevel entries. Each level lists its projectile, muzzle effect, timing and spread values,
 * plus AmmoLevelPoint offsets with a position and angle per shot point. AmmoAttr is a separate
 * runtime record of one weapon's current reload time, clip, rank and load index.
 */
using UnityEngine;

public class AmmoManager : MonoBehaviour {

    //AmmoCfg
    [System.Serializable]
    public struct AmmoCfg {
        public AmmoType type;
        public AmmoLevel[] ammoLevels;
        public bool isAttached;
        public bool isSolo;
        public bool isBossOffsetX;
        public bool isBossOffsetY;
    }

    //AmmoLevel
    [System.Serializable]
    public struct AmmoLevel {
        public GameObject projectile;
        public GameObject muzzleFX;
        public AmmoLevelPoint[] ammoLevelPoints;
        public float reloadTime;
        public float speed;
        public float horizontalSpeed;
        public float interval;
        public float radius;
        public int clip;
        public int variableHorizontal;
        public int variableVertical;
        public int variableAngle;
        public int certainHorizontal;
        public int certainVertical;
        public int certainAngle;
        public bool isAlternateClip;
    }

    //AmmoLevelPoint
    [System.Serializable]
    public struct AmmoLevelPoint {
        public Vector2 pointOffset;
        public float angleOffset;
    }

    public AmmoCfg[] ammoCfgs;
}

//AmmoType
public enum AmmoType {
    None, A, B, C, D, E, F, G, H, I, J, DEFAULT
}

//AmmoAttr
public struct AmmoAttr {
    public AmmoType type;
    public float curReloadTime;
    public int curClip;
    public int rank;
    public int loadIndex;

    //InitDefault
    public void InitDefault(AmmoType tp) {
        // Only the type is assigned; every other field keeps whatever value it already held, which
        // is zero for a freshly created struct.
        type = tp;
    }
}
