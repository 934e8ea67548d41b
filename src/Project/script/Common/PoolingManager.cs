/*
 * Keeps reusable inactive copies of prefabs and hands them out by prefab name. InitPool must run
 * first: it builds one list for each configured prefab and fills it with that prefab's amount of
 * inactive copies, parented here. InstantiatePM reuses the first inactive copy, or creates and
 * adds a new one when every copy is in use. DestroyPM only deactivates an object, which frees it
 * for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolingManager : MonoBehaviour
{
    public PoolingItems[] poolingItems;

    /// <summary>
    /// One list for each poolingItems entry, at the same index; null until InitPool runs.
    /// </summary>
    private List<GameObject>[] pooledItems;

    [System.Serializable]
    public struct PoolingItems
    {
        public GameObject prefab;
        public int amount;
    }

    public void InitPool()
    {
        pooledItems = new List<GameObject>[poolingItems.Length];
        for (int i = 0; i < poolingItems.Length; i++)
        {
                pooledItems[i] = new List<GameObject>();
                for (int j = 0; j < poolingItems[i].amount; j++)
                {
                    GameObject temp = Instantiate(poolingItems[i].prefab);
                    temp.SetActive(false);
                    pooledItems[i].Add(temp);
                    temp.transform.parent = this.transform;
                }
        }
    }

    public void DestroyPM(GameObject myObject)
    {
        // Deactivating is all it takes to return an object; it keeps its position and any parent
        // that InstantiatePM gave it.
        myObject.SetActive(false);
    }

    public GameObject InstantiatePM(string itemType)
    {
        GameObject temp = GetPooledItem(itemType);
        if (temp == null)
        {
            Debug.LogError("Wrong pool item!");
            return null;
        }
        temp.SetActive(true);

        return temp;
    }

    public GameObject InstantiatePM(string itemType, Vector3 itemPosition, Quaternion itemRotation)
    {
        GameObject temp = GetPooledItem(itemType);
        if (temp == null)
        {
            Debug.LogError("Wrong pool item!");
            return null;
        }
        temp.transform.position = itemPosition;
        temp.transform.rotation = itemRotation;
        temp.SetActive(true);

        return temp;
    }

    public GameObject InstantiatePM(string itemType, Vector3 itemPosition, Quaternion itemRotation, Transform myParent)
    {
        GameObject temp = GetPooledItem(itemType);
        if (temp == null)
        {
            Debug.LogError("Wrong pool item!");
            return null;
        }
        temp.transform.position = itemPosition;
        temp.transform.rotation = itemRotation;
        // A null parent leaves the current parent unchanged, which is this pool for copies that
        // were never moved.
        if(myParent != null)
            temp.transform.parent = myParent;
        temp.SetActive(true);

        return temp;
    }

    GameObject GetPooledItem(string itemType)
    {
        // A prefab matches when its name equals the requested name exactly, and an unknown name
        // returns null. Example: with 3 copies all active, a fourth request creates a new copy,
        // adds it, and the list grows to 4.
        for (int i = 0; i < poolingItems.Length; i++)
            if (string.Equals(poolingItems[i].prefab.name, itemType) && itemType.Contains(poolingItems[i].prefab.name))
            {
                for (int j = 0; j < pooledItems[i].Count; j++)
                    if (!pooledItems[i][j].activeInHierarchy)
                        return pooledItems[i][j];

                GameObject temp = Instantiate(poolingItems[i].prefab);
                temp.SetActive(false);
                pooledItems[i].Add(temp);
                temp.transform.parent = transform;
                return temp;
            }
        return null;
    }
}
