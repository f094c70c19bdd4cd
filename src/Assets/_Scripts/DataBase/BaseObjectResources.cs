/*
 * Lazily loads every BaseObject asset under Resources on the first lookup and keeps them in one
 * static instance; GetObjectByID returns the first asset whose ID matches, or null if none does.
 */
using UnityEngine;
using System;

public class BaseObjectResources {

    BaseObject[] baseObjectPool;
    private static BaseObjectResources instance;

    private BaseObjectResources() {
        baseObjectPool = Resources.LoadAll<BaseObject>(string.Empty);
    }

    private static BaseObjectResources Instance {
        get {
            if(instance == null)
                instance = new BaseObjectResources();
            return instance;
        }
    }

    public static BaseObject GetObjectByID(int id) {
        return Array.Find<BaseObject>(Instance.baseObjectPool, x => x.ObjectID == id);
    }
}
