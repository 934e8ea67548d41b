/*
 * Gives landing feedback. LandingSFX plays the AudioSource on this object. LandingFX takes a copy
 * of landingFX from the PoolingManager on the object named GameManager, places it at this
 * transform's position and rotation, and passes that manager to the copy's Recycle component. Each
 * step stops quietly when its piece is missing.
 */
using UnityEngine;

//Landing
public class Landing : MonoBehaviour {

    //landingFX
    public ParticleSystem landingFX;

    //LandingSFX
    void LandingSFX() {
        AudioSource landingSource = GetComponent<AudioSource>();
        if(landingSource != null) {
            landingSource.Play();
        }
    }

    //Invoked landingFX
    void LandingFX() {

        //without landingFX
        if(landingFX == null) {
            return;
        }

        //without findObj
        GameObject findObj = GameObject.Find("GameManager");
        if(findObj == null) {
            return;
        }

        //get poolingMan
        PoolingManager poolingMan = findObj.GetComponent<PoolingManager>();
        if(poolingMan == null) {
            return;
        }

        //set Pooling
        GameObject poolObj = poolingMan.InstantiatePM(landingFX.name,transform.position,transform.rotation);
        if(poolObj == null) {
            return;
        }

        //set recycle
        Recycle recycle = poolObj.GetComponent<Recycle>();
        if(recycle == null) {
            return;
        }

        //pooling 
        recycle.SetRecycle(poolingMan);
    }
}
