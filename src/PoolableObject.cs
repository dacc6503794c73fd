using UnityEngine;
using System;


public abstract class PoolableObject : MonoBehaviour
{
    public bool canBePooled = false;

    private LifetimeEvents lifetime;
    private bool callStartOnNextUpdate = false;

    public PoolableObject PoolPrototype { get; set; }

    protected virtual void Start()
    {
        lifetime = GetComponent<LifetimeEvents>();
    }

    private void Update()
    {
        // Start is deferred to the frame after reuse rather than run inside PrepareForReuse.
        if (callStartOnNextUpdate)
        {
            //workaround for calling Start on the following frame -> fixes bug where scene already exists with the same object we try to instantiate
            ResettableMonoBehaviour[] resettables = GetComponentsInChildren<ResettableMonoBehaviour>(false);
            foreach (ResettableMonoBehaviour child in resettables)
            {
                child.Start();
            }

            callStartOnNextUpdate = false;
        }
    }

    internal void PrepareForPool()
    {
        // Throws on non-poolable objects; ObjectManager checks canBePooled before calling.
        if (!canBePooled)
        {
            throw new Exception("This object can not be put in the pool.");
        }

        prepareForPool();
    }

    internal void PrepareForReuse()
    {
        if (!canBePooled)
        {
            throw new Exception("This object can not be put in the pool.");
        }

        // The order is before-reuse event, component reset, then reused event.
        lifetime.OnBeforeReuse();
        prepareForReuse();
        lifetime.OnReused();
    }

    protected virtual void prepareForPool()
    {
        // Deactivation must come before the resettable cleanup; see the note below.
        gameObject.SetActive(false);

        //bug in external plugin Nasygames_PaymentManager causes NullReferenceException if the IAPButton OnDisable method is called
        //thus, gameObject.SetActive(false) has to be called before the ResettableMonoBehavioir cleanup.
        ResettableMonoBehaviour[] resettables = GetComponentsInChildren<ResettableMonoBehaviour>(true);
        foreach (ResettableMonoBehaviour child in resettables)
        {
            child.OnPooled();
        }
    }

    protected virtual void prepareForReuse()
    {
        //reset everything (no method-access from the outside)
        Component[] components = GetComponentsInChildren<Component>(true);
        foreach (Component component in components)
        {
            resetComponent(component);
        }

        gameObject.SetActive(true);
        // Start is not called here; Update on the next frame calls it on active resettables only.
        callStartOnNextUpdate = true;
    }

    private void resetComponent(Component comp)
    {
        if (comp is ResettableMonoBehaviour)
        {
            (comp as ResettableMonoBehaviour).ResetBehaviour();
        }
        else if (comp is PoolableObject)
        {
            return; //do not reset this object (the root object)
        }
        else if (comp is Transform || comp is MeshFilter || comp is MeshRenderer)
        {
            return; //everything below here can not be ResettableMonoBehaviour but also needs no reset
        }
        else if (comp is TrailRenderer)
        {
            // Setting time to zero and back clears the trail, so a reused object does not draw a
            // streak from its old position.
            float startTime = (comp as TrailRenderer).time;
            (comp as TrailRenderer).time = 0;
            (comp as TrailRenderer).time = startTime;
        }
        else
        {
            // Any other component type is left unreset and only logged.
            Debug.LogWarning("Can not reset " + comp);
        }
    }
}
