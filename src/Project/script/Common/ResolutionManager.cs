/*
 * Applies the dropdown's selected index as a screen resolution taken from resolutions, keeping the
 * current full-screen state; an index outside the array only logs a warning.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResolutionManager : MonoBehaviour
{
    [Serializable]
    public struct ResolutionInfo
    {
        public int width;
        public int height;
    }

    // Data
    public ResolutionInfo[] resolutions;
    public Dropdown resolutionDropdown;

    // An access function to apply the selected resolution
    public void SetResolution()
    {
        int i = resolutionDropdown.value;
        if (i < 0 || i >= resolutions.Length)
        {
            Debug.LogWarning("Out of Resolution!");
            return;
        }

        Screen.SetResolution(resolutions[i].width, resolutions[i].height, Screen.fullScreen);
    }
}
