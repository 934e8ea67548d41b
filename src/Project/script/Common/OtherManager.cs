/*
 * Shows frames per second and the network round-trip time, both refreshed once per second of
 * accumulated frame time. Update adds the frame time, lets both helpers read it, and resets it
 * only after they have seen the full second.
 */
using UnityEngine;
using UnityEngine.UI;

public class OtherManager : MonoBehaviour
{
    // Data
    public Text fps;
    public Text rtt;
    ZMNetworkManager zmNetworkManager;
    float timer;
    int frame;

    private void Start()
    {
        // Found by object name; without it the rtt text is never written.
        GameObject temp = GameObject.Find("ZMNetworkManager");
        if(temp != null)
            zmNetworkManager = temp.GetComponent<ZMNetworkManager>();
    }

    private void Update()
    {
        timer += Time.deltaTime;

        UpdateFrame();
        UpdateRtt();

        if(timer >= 1)
            timer = 0;
    }

    void UpdateFrame()
    {
        frame++;
        if (timer >= 1)
        {
            fps.text = frame.ToString();
            // Example: 45 frames counted in the second show 45 in green, 20 in yellow and 10 in
            // red.
            if (frame >= 30)
                fps.color = Color.green;
            else if (frame >= 15)
                fps.color = Color.yellow;
            else
                fps.color = Color.red;
            frame = 0;
        }
    }

    void UpdateRtt()
    {
        if (zmNetworkManager != null && timer >= 1)
            rtt.text = zmNetworkManager.GetRTT().ToString();
    }
}
