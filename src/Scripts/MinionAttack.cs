/*
 * Drives a minion's ranged attack, contact damage and optional pull effect. Init sets up one ammo
 * slot per AmmoManager config, and AddAmmo ranks up the slot for minionAmmoType. Update counts
 * down reload timers and puts refilled slots back in the load queue. AIAttack starts repeated
 * calls of the method named by attackText. Attack fires from the first loaded slot through
 * RegularAmmo, which spawns pooled projectiles with spread and homing. An empty clip sends the
 * slot back to reload and stops the repeat, so AIAttack must be called again. While dragFX is set,
 * FixedUpdateDrag pulls nearby players for dragDuration after each AIAttack.
 */
using UnityEngine;

public class MinionAttack : MonoBehaviour
{
    public Transform dummyMuzzle;
    public AmmoType minionAmmoType;
    public float minionAttackDelay;
    public string attackText;
    public int minionAmmoRank;
    public bool isLastStraw;

    [Header("Body Damage Configs")]
    public string playerText;
    public int damage;
    public bool isSuicide;

    [Header("Drag Configs")]
    public Animator dragAnimator;
    public ParticleSystem dragFX;
    public AudioSource dragAudioSource;
    public LayerMask checkDragLayer;
    public float dragRadius;
    public float dragDuration;
    public float dragActiveInterval;
    public float dragForce;
    public float dragAnimSpeed;
    public float dragSmoothTime;
    public int maxDragAmt;

    private AmmoManager ammoManager;
    private PoolingManager poolingManager;
    /// <summary>
    /// One entry per AmmoManager config, with the same index, so ammoAttrs[i] always pairs with
    /// ammoManager.ammoCfgs[i].
    /// </summary>
    private AmmoAttr[] ammoAttrs;

    /// <summary>
    /// Fixed-size buffer of up to maxDragAmt pulled players; it is only created when dragFX is set,
    /// and every drag path returns early otherwise.
    /// </summary>
    private PlayerMotion[] dragPlayMotions;

    private Transform minionTrans;
    private MinionHP minionHP;

    private float dragTimer;
    private float dragActiveTimer;
    /// <summary>
    /// Velocity state for Mathf.SmoothDamp on the animator speed, shared by the drag-on and
    /// drag-off easing so speed changes stay continuous when dragging toggles.
    /// </summary>
    private float currentVelocity;
    private bool isDraging;

    public bool IsDraging
    {
        get
        {
            return isDraging;
        }
    }

    /// <summary>
    /// Runs through InitMinionAttack. It rebuilds every slot and timer, so calling it again resets
    /// the attack state. AddAmmo runs last because it needs ammoAttrs to exist.
    /// </summary>
    private void StartAttack()
    {
        GameObject gameManager = GameObject.Find("GameManager");
        if(gameManager!=null)
        {
            ammoManager = gameManager.GetComponent<AmmoManager>();
            poolingManager = gameManager.GetComponent<PoolingManager>();
        }

        ammoAttrs = new AmmoAttr[ammoManager.ammoCfgs.Length];
        for (int i = 0; i < ammoManager.ammoCfgs.Length; i++)
        {
            ammoAttrs[i] = new AmmoAttr();
            ammoAttrs[i].InitDefault(ammoManager.ammoCfgs[i].type);
        }

        if (dragFX != null)
        {
            dragPlayMotions = new PlayerMotion[maxDragAmt];
        }

        minionTrans = transform;
        minionHP = GetComponent<MinionHP>();

        dragTimer = 0.0F;
        dragActiveTimer = 0.0F;
        isDraging = false;

        AddAmmo(minionAmmoType,minionAmmoRank);
    }

    /// <summary>
    /// A slot with rank 0 or with curReloadTime exactly 0 is idle or already loaded. Only a
    /// positive timer counts down.
    /// </summary>
    private void Update()
    {
        if (ammoAttrs == null) return;
        for (int i = 0; i < ammoAttrs.Length; i++)
        {
            if (ammoAttrs[i].rank <= 0) continue;

            if (ammoAttrs[i].curReloadTime == 0.0F) continue;
            if (ammoAttrs[i].curReloadTime > 0.0F)
            {
                ammoAttrs[i].curReloadTime -= Time.deltaTime;
            }

            // When reload ends, the clip is refilled from the current level and the timer is set
            // to exactly 0 so this slot is skipped next frame. SortLoad then puts it at the back
            // of the load queue.
            if(ammoAttrs[i].curReloadTime<=0.0F)
            {
                if (ammoAttrs[i].rank <= ammoManager.ammoCfgs[i].ammoLevels.Length)
                {
                    ammoAttrs[i].curClip = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1].clip;
                }
                ammoAttrs[i].curReloadTime = 0.0F;

                SortLoad(i);
            }
        }
    }

    private void FixedUpdate()
    {
        FixedUpdateDrag();
    }

    /// <summary>
    /// Runs on the physics step, so timers use fixedDeltaTime.
    /// </summary>
    private void FixedUpdateDrag()
    {
        if (dragFX == null) return;

        if (isDraging)
        {
            dragTimer += Time.fixedDeltaTime;
            if(dragTimer<dragDuration)
            {
                dragActiveTimer += Time.fixedDeltaTime;
                // Targets are only rescanned once a full interval has built up, so the first scan
                // of a drag comes after dragActiveInterval, not on the first step. Example:
                // interval 0.5 and a 0.02 step gives about 25 steps before the first pull.
                if(dragActiveTimer>=dragActiveInterval)
                {
                    dragActiveTimer = 0.0F;
                    Collider[] dragColliders = Physics.OverlapSphere(minionTrans.position, dragRadius, checkDragLayer.value);
                    for(int i=0;i<dragPlayMotions.Length;i++)
                    {
                        // Slots past the number of hits are nulled, so players who left the sphere
                        // stop being pulled at the next scan. Colliders beyond maxDragAmt are
                        // ignored.
                        dragPlayMotions[i] = i >= dragColliders.Length ? null : dragColliders[i].GetComponent<PlayerMotion>();
                    }
                }

                if(dragFX.isStopped)
                {
                    dragFX.Play();
                    if(dragAudioSource!=null)
                    {
                        if(dragAudioSource.isPlaying)
                        {
                            dragAudioSource.Stop();
                        }
                        dragAudioSource.Play();
                    }
                }
            }
            else
            {
                // Drag ends and the targets are cleared before the pull loop below, so no pull
                // happens on the ending step.
                isDraging = false;
                dragTimer = 0.0F;
                dragActiveTimer = 0.0F;
                for (int i=0;i<dragPlayMotions.Length;i++)
                {
                    dragPlayMotions[i] = null;
                }
                if(dragFX.isPlaying)
                {
                    dragFX.Stop(true,ParticleSystemStopBehavior.StopEmitting);
                }
            }

            for (int i=0;i<dragPlayMotions.Length;i++)
            {
                if(dragPlayMotions[i]!=null)
                {
                    dragPlayMotions[i].SetDragged(minionTrans.position,dragForce);
                }
            }
            if(dragAnimator!=null)
            {
                // While dragging, the animator eases toward dragAnimSpeed. Once dragging stops, it
                // eases back to 1.
                dragAnimator.speed = Mathf.SmoothDamp(dragAnimator.speed, dragAnimSpeed, ref currentVelocity, dragSmoothTime);
            }
        }
        else
        {
            if (dragAnimator != null)
            {
                dragAnimator.speed = Mathf.SmoothDamp(dragAnimator.speed, 1.0F, ref currentVelocity, dragSmoothTime);
            }
        }
    }

    /// <summary>
    /// Contact damage applies only when damage is positive and the other collider has the
    /// playerText tag. OnTriggerEnter below repeats the same logic for trigger colliders.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (damage <= 0) return;
        if (collision.collider.CompareTag(playerText))
        {
            PlayerHP playerHP = collision.collider.GetComponent<PlayerHP>();
            if(playerHP!=null)
            {
                playerHP.Hurt(damage);
            }
            if(isSuicide && playerHP!=null)
            {
                // A suicide minion kills itself on hitting a player. The result of
                // CheckPlayerHPLocalPlayer is passed on as isOnlySend to BattleManager.MinionDie.
                minionHP.LethalHurt(playerHP.CheckPlayerHPLocalPlayer());
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (damage <= 0) return;
        if (other.CompareTag(playerText))
        {
            PlayerHP playerHP = other.GetComponent<PlayerHP>();
            if (playerHP != null)
            {
                playerHP.Hurt(damage);
            }
            if (isSuicide && playerHP != null)
            {
                minionHP.LethalHurt(playerHP.CheckPlayerHPLocalPlayer());
            }
        }
    }

    /// <summary>
    /// Raises the rank of every slot of type at. consumeIndex is not read here. A slot already at
    /// the top level is left unchanged, and the method returns.
    /// </summary>
    public void AddAmmo(AmmoType at, int addRank, int consumeIndex = -1)
    {
        for (int i=0;i<ammoAttrs.Length;i++)
        {
            if(ammoAttrs[i].type==at)
            {
                if(ammoAttrs[i].rank==ammoManager.ammoCfgs[i].ammoLevels.Length)
                {
                    Debug.Log("Ammo is full. AmmoType is: " + at);
                    return;
                }

                if(ammoAttrs[i].rank==0)
                {
                    // A small positive timer makes Update treat a newly ranked slot as finishing a
                    // reload on its next frame. That refills the clip and queues the slot.
                    ammoAttrs[i].curReloadTime = 0.01F;
                }

                // The clamp keeps rank between its old value and the level count. Example: rank 0,
                // addRank 5, 3 levels gives rank 3. A negative addRank cannot lower the rank.
                ammoAttrs[i].rank = Mathf.Clamp(ammoAttrs[i].rank + addRank, ammoAttrs[i].rank, ammoManager.ammoCfgs[i].ammoLevels.Length);
            }
        }
    }
    
    /// <summary>
    /// Does nothing while a repeat is already scheduled, so repeated AI calls don't stack. The drag
    /// still starts before the ammo check, so it runs even with nothing loaded.
    /// </summary>
    public void AIAttack()
    {
        if(IsInvoking(attackText))
        {
            return;
        }

        if(dragFX!=null)
        {
            isDraging = true;
        }

        int ammoIndex = GetNextLoadedAmmo();
        if (ammoIndex < 0) return;

        if (ammoAttrs[ammoIndex].rank <= ammoManager.ammoCfgs[ammoIndex].ammoLevels.Length)
        {
            // The repeat interval is taken from the slot's current level when the repeat starts. A
            // rank change mid-clip takes effect only on the next AIAttack.
            InvokeRepeating(attackText, minionAttackDelay, ammoManager.ammoCfgs[ammoIndex].ammoLevels[ammoAttrs[ammoIndex].rank - 1].interval);
        }
    }

    /// <summary>
    /// Cancels any scheduled repeat and fires one shot at once.
    /// </summary>
    public void LastStrawAIAttack()
    {
        if(IsInvoking(attackText))
        {
            CancelInvoke(attackText);
        }
        Attack();
    }

    private void Attack()
    {
        // A deactivated minion cancels its repeat so pooled objects don't keep firing.
        if(!gameObject.activeSelf)
        {
            if(IsInvoking(attackText))
            {
                CancelInvoke(attackText);
            }
            return;
        }

        int ammoIndex = GetNextLoadedAmmo();
        if (ammoIndex < 0) return;

        // The spread values are computed before curClip is decremented, so the first shot of a
        // clip uses index 0 in the Get helpers.
        RegularAmmo(minionTrans.name,
                    minionTrans.position,
                    minionTrans.rotation.eulerAngles,
                    ammoIndex,
                    ammoAttrs[ammoIndex].rank,
                    GetProjectileHorizontal(ammoIndex),
                    GetProjectileVertical(ammoIndex),
                    GetProjectileAngle(ammoIndex),
                    GetHomingTargetName(ammoIndex));

        ammoAttrs[ammoIndex].curClip--;
        if(ammoAttrs[ammoIndex].curClip<=0)
        {
            // On an empty clip the slot leaves the load queue and starts reloading. The repeat is
            // cancelled, and AIAttack has to restart it.
            SortReload(ammoIndex);

            if(IsInvoking(attackText))
            {
                CancelInvoke(attackText);
            }
        }
    }

    private void RegularAmmo(string ownerName, Vector3 syncPos, Vector3 syncRot, int ammoIndex, int rank, int varHorizontal,
                             int varVertical,int varAngle, string homingName)
    {
        // The muzzle is unparented once and then placed at the given pose on each shot. Its right
        // and forward axes then give the spread directions, and later minion motion does not move
        // it.
        if(dummyMuzzle.IsChildOf(minionTrans))
        {
            dummyMuzzle.SetParent(null);
        }
        Quaternion syncQuat = Quaternion.identity;
        syncQuat.eulerAngles = syncRot;
        dummyMuzzle.SetPositionAndRotation(syncPos, syncQuat);

        AmmoManager.AmmoCfg ammoCfg = ammoManager.ammoCfgs[ammoIndex];
        if (rank > ammoCfg.ammoLevels.Length)
        {
            Debug.LogError("Rank is out of level length!");
            return;
        }

        // An empty name means no homing target. Otherwise the target is looked up by object name.
        GameObject homingTargetObj = homingName == string.Empty ? null : GameObject.Find(homingName);

        for (int i = 0; i < ammoCfg.ammoLevels[rank - 1].ammoLevelPoints.Length; i++)
        {
            Vector2 pos = ammoCfg.ammoLevels[rank - 1].ammoLevelPoints[i].pointOffset;
            // Spread values are scaled by 0.01 and added to the level point offset. Example:
            // varHorizontal 10 and pointOffset.x 0.5 place the shot 0.6 units along muzzle right.
            // The y offset goes along muzzle forward.
            Vector3 posVarHorizontal = (varHorizontal * 0.01F + pos.x) * dummyMuzzle.right;
            Vector3 posVarVertical = (varVertical * 0.01F + pos.y) * dummyMuzzle.forward;

            Vector3 initPos = dummyMuzzle.position + posVarHorizontal + posVarVertical;

            float angle = ammoCfg.ammoLevels[rank - 1].ammoLevelPoints[i].angleOffset;
            Quaternion targetRotation = Quaternion.identity;
            Vector3 targetEuler = Vector3.zero;
            // Only yaw is changed: the level point's angleOffset plus the shot's varAngle, in
            // degrees.
            targetEuler.Set(dummyMuzzle.eulerAngles.x, dummyMuzzle.eulerAngles.y + angle+varAngle, dummyMuzzle.eulerAngles.z);
            targetRotation.eulerAngles = targetEuler;

            // One pooled projectile per level point. A point whose spawn fails or has no
            // Projectile is skipped, and the others still fire.
            GameObject projectileObj = poolingManager.InstantiatePM(ammoCfg.ammoLevels[rank - 1].projectile.name, initPos, targetRotation);
            if (projectileObj == null)
            {
                continue;
            }

            Projectile projectile = projectileObj.GetComponent<Projectile>();
            if (projectile == null)
            {
                continue;
            }
            projectile.SetInit(ownerName, ammoCfg.ammoLevels[rank - 1].speed, ammoCfg.ammoLevels[rank - 1].horizontalSpeed, poolingManager, homingTargetObj, false, minionHP.CenterPosition);

            if (ammoCfg.ammoLevels[rank - 1].muzzleFX != null)
            {
                GameObject muzzleObj = poolingManager.InstantiatePM(ammoCfg.ammoLevels[rank - 1].muzzleFX.name, initPos, targetRotation);
                if (muzzleObj != null)
                {
                    Recycle recycle = muzzleObj.GetComponent<Recycle>();
                    if (recycle != null)
                    {
                        recycle.SetRecycle(poolingManager);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only slots of minionAmmoType can fire, and only when loadIndex is positive, meaning the slot
    /// is loaded and queued. Returns -1 when none is ready.
    /// </summary>
    private int GetNextLoadedAmmo()
    {
        for (int i = 0; i < ammoAttrs.Length; i++)
        {
            if (ammoAttrs[i].type == minionAmmoType)
            {
                if (ammoAttrs[i].loadIndex > 0)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    private int GetProjectileHorizontal(int i)
    {
        int varHorizontal = 0;
        AmmoManager.AmmoLevel ammoLevel = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1];
        if (ammoLevel.variableHorizontal > 0)
        {
            // Random.Range on ints excludes its maximum, so the +1 makes the range symmetric and
            // inclusive. Example: 3 gives -3 through 3.
            varHorizontal = Random.Range(-ammoLevel.variableHorizontal, ammoLevel.variableHorizontal + 1);
        }
        else if (ammoLevel.certainHorizontal != 0)
        {
            // index counts shots already fired from this clip. Example: clip 5, curClip 3 gives
            // index 2, so certainHorizontal 10 yields 20, stepping outward each shot. With
            // isAlternateClip, even indexes give -10 and odd give +10. Random spread takes
            // priority over stepped spread.
            int index = Mathf.Clamp(ammoLevel.clip - ammoAttrs[i].curClip, 0, ammoLevel.clip);
            varHorizontal = ammoLevel.certainHorizontal * (!ammoLevel.isAlternateClip ? index : (index % 2) != 0 ? 1 : -1);
        }
        return varHorizontal;
    }

    /// <summary>
    /// Same rules as GetProjectileHorizontal, applied to the forward offset.
    /// </summary>
    private int GetProjectileVertical(int i)
    {
        int varVertical = 0;
        AmmoManager.AmmoLevel ammoLevel = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1];
        if (ammoLevel.variableVertical > 0)
        {
            varVertical = Random.Range(-ammoLevel.variableVertical, ammoLevel.variableVertical + 1);
        }
        else if (ammoLevel.certainVertical != 0)
        {
            int index = Mathf.Clamp(ammoLevel.clip - ammoAttrs[i].curClip, 0, ammoLevel.clip);
            varVertical = ammoLevel.certainVertical * (!ammoLevel.isAlternateClip ? index : (index % 2) != 0 ? 1 : -1);
        }
        return varVertical;
    }

    /// <summary>
    /// Same rules as GetProjectileHorizontal, applied to the yaw offset in degrees.
    /// </summary>
    private int GetProjectileAngle(int i)
    {
        int varAngle = 0;
        AmmoManager.AmmoLevel ammoLevel = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1];
        if (ammoLevel.variableAngle > 0)
        {
            varAngle = Random.Range(-ammoLevel.variableAngle, ammoLevel.variableAngle + 1);
        }
        else if (ammoLevel.certainAngle != 0)
        {
            int index = Mathf.Clamp(ammoLevel.clip - ammoAttrs[i].curClip, 0, ammoLevel.clip);
            varAngle = ammoLevel.certainAngle * (!ammoLevel.isAlternateClip ? index : (index % 2) != 0 ? 1 : -1);
        }
        return varAngle;
    }

    private string GetHomingTargetName(int i)
    {
        AmmoManager.AmmoLevel ammoLevel = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1];
        // Homing settings are read from the projectile prefab of the slot's current level. A zero
        // homing layer mask turns homing off.
        Projectile projectile = ammoLevel.projectile.GetComponent<Projectile>();
        if (projectile == null || projectile.homingLayer.value == 0)
        {
            return string.Empty;
        }

        float squareHomingDistance = float.MaxValue;
        int nearestIndex = -1;
        Collider[] homingTargets = Physics.OverlapSphere(minionTrans.position, projectile.homingRadius, projectile.homingLayer.value);
        for (int j = 0; j < homingTargets.Length; j++)
        {
            Vector3 vectorToHomingTarget = homingTargets[j].transform.position - minionTrans.position;
            // A homingAngle of 360 accepts every hit. Otherwise a target must lie within half the
            // angle of the minion's forward. Example: 90 allows 45 degrees to either side.
            if (projectile.homingAngle == 360.0F || Vector3.Angle(minionTrans.forward, vectorToHomingTarget) <= (projectile.homingAngle * 0.5F))
            {
                if (vectorToHomingTarget.sqrMagnitude < squareHomingDistance)
                {
                    squareHomingDistance = vectorToHomingTarget.sqrMagnitude;
                    nearestIndex = j;
                }
            }
        }
        // Returns the name of the nearest accepted target by squared distance, or an empty string
        // if none qualifies.
        return nearestIndex < 0 ? string.Empty : homingTargets[nearestIndex].transform.name;
    }

    /// <summary>
    /// loadIndex values form a 1-based queue of loaded slots. Removing this slot sets it to 0 and
    /// shifts every later entry down by one, so the queue stays gapless. Example: indexes 1,2,3
    /// with slot 2 removed become 1,0,2.
    /// </summary>
    private void SortReload(int i)
    {
        if (ammoAttrs[i].rank <= ammoManager.ammoCfgs[i].ammoLevels.Length)
        {
            ammoAttrs[i].curReloadTime = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1].reloadTime;
        }

        int tmpIndex = ammoAttrs[i].loadIndex;
        ammoAttrs[i].loadIndex = 0;
        for (int j = 0; j < ammoAttrs.Length; j++)
        {
            if (ammoAttrs[j].loadIndex > tmpIndex)
            {
                ammoAttrs[j].loadIndex--;
            }
        }
    }

    /// <summary>
    /// Appends the slot at the end of the load queue, one past the current highest loadIndex.
    /// Example: queue 1,2 gives the new slot 3.
    /// </summary>
    private void SortLoad(int i)
    {
        int maxLoadIndex = 0;
        for (int j = 0; j < ammoAttrs.Length; j++)
        {
            if (maxLoadIndex < ammoAttrs[j].loadIndex)
            {
                maxLoadIndex = ammoAttrs[j].loadIndex;
            }
        }
        ammoAttrs[i].loadIndex = maxLoadIndex + 1;
    }

    public void InitMinionAttack()
    {
        StartAttack();
    }
}
