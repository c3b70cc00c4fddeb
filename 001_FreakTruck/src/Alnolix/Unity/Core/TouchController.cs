using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using Debug = UnityEngine.Debug;

namespace Alnolix.Unity.Core
{

    public class TouchController : BaseObject
    {
        #region static
        [SerializeField] private Camera currentCamera;

        private static bool created = false;
        private static TouchController current;

        public static TouchController Current
        {
            get
            {
                if (!created)
                {
                    GameObject cont = new GameObject("TouchController");
                    DontDestroyOnLoad(cont);
                    current = cont.AddComponent<TouchController>();
                    created = true;
                }
                return current;
            }
        }
        #endregion

        private class TouchListener
        {
            internal static uint nextId = 0;

            internal uint id;
            internal Component target;
            internal Action<TouchData> callback;
            internal bool destroyWithTarget;

            internal TouchListener(Component target, Action<TouchData> callback)
            {
                this.target = target;
                this.callback = callback;
                this.destroyWithTarget = target != null;
                this.id = nextId++;
            }
        }


        //////////       Messages      /////////
        TouchData currentTouchData;
        public TouchData CurrentTouchData
        {
            get
            {
                return currentTouchData;
            }
        }

        private String ON_TOUCH_BEGAN = "xOnTouchBegan";
        private String ON_TOUCH_TAP = "xOnTap";
        private String ON_TOUCH_ENDED = "xOnTouchEnded";
        private String ON_TOUCH_MOVED = "xOnTouchMoved";
        private String ON_TOUCH_OVER = "xOnTouchOver";
        private String ON_TOUCH_OUT = "xOnTouchOut";
        private String ON_HOVER_MOVED = "xOnHoverMoved";
        private String ON_HOVER_OVER = "xOnHoverOver";
        private String ON_HOVER_OUT = "xOnHoverOut";
        private String ON_LEAVE = "xOnTouchLeave";
        private String ON_DROP_IN = "xOnTouchDropIn";
        private String ON_DROP_TO = "xOnTouchDropTo";
        private String ON_CANCEL = "xOnTouchCancelled";


        [SerializeField]
        bool anable3D = true;
        [SerializeField]
        bool anable2D = true;


        private bool isMouseChecked = false;   //finded mouse
        public bool IsMouseChecked
        {
            get
            {
                return isMouseChecked;
            }
        }
        private bool isTouchChecked = false;    //finded touch
        public bool IsTouchChecked
        {
            get
            {
                return isTouchChecked;
            }
        }



        protected override void Awake()
        {

            autoRegisterUpdate = false;
            base.Awake();

#if !UNITY_EDITOR
            Input.simulateMouseWithTouches = false;
#endif

            var len = listeners2d.Length;

            for (var i = 0; i < len; ++i)
            {
                listeners2d[i] = new List<TouchListener>();
            }

            for (var i = 0; i < len; ++i)
            {
                listeners3d[i] = new List<TouchController.TouchListener>();
            }


            current = this;
            created = true;

            updateEnable = true;
            UpdateManager.Current.RegisterUpdate(this, 0);
        }

        HashSet<int> lastTouches = new HashSet<int>();

        Type limitType = typeof(MonoBehaviour);
        BindingFlags methodFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

        private List<TouchListener>[] listeners2d = new List<TouchListener>[100];    //通过 TouchController 记录每个注册的Listener的对象实例引用
        private List<TouchListener>[] listeners3d = new List<TouchController.TouchListener>[100];

        GameObject[] started = new GameObject[100];
        GameObject[] overed = new GameObject[100];
        GameObject[] flyed = new GameObject[100];


        protected override void Start()
        {
            base.Start();
            enabled = true;

        }


        private void OnDestroy()
        {
            current = null;
        }

        public override void OnUpdate()
        {

            if (!isMouseChecked && Input.GetMouseButton(0))
            {
                isMouseChecked = true;
            }
            if (!isTouchChecked && Input.touchCount > 0)
            {
                isTouchChecked = true;
            }


            touchTest();
        }

        void touchTest()
        {
            if (currentCamera == null)
            {
                currentCamera = Camera.main;

                return;
            }

            var touchSupported = Input.touchSupported;

            HashSet<int> newTouches = new HashSet<int>();

            int currentTouchCount = 0;
            if (touchSupported)
            {
                currentTouchCount = Input.touchCount;
                if (currentTouchCount > 98)
                {
                    currentTouchCount = 98;
                }
                for (var i = 0; i < currentTouchCount; ++i)
                {
                    Touch touch = Input.GetTouch(i);
                    TouchPhase phase = touch.phase;

                    if (phase == TouchPhase.Stationary) phase = TouchPhase.Moved;

                    int fingerId = touch.fingerId;

                    if (!newTouches.Contains(fingerId))
                    {
                        newTouches.Add(fingerId);
                    }

                    bool eventStoped = true;
                    if (anable2D)
                    {
                        eventStoped = !touch2d(phase, touch, i, fingerId, touch.position);
                    }
                    if (anable3D && eventStoped)
                    {
                        touch3d(phase, touch, i, fingerId, touch.position);
                    }
                }
            }

            if (isMouseChecked)  //已经开始检查鼠标
            {
                int fingerId = 99;
                TouchPhase phase = TouchPhase.Canceled;

                if (Input.GetMouseButtonDown(0))
                {
                    phase = TouchPhase.Began;
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    phase = TouchPhase.Ended;
                }
                else if (Input.GetMouseButton(0))
                {
                    phase = TouchPhase.Moved;
                }
                else
                {
                    phase = TouchPhase.Stationary;
                }
                Touch touch = new Touch();

                if (phase != TouchPhase.Stationary)
                {

                    if (!newTouches.Contains(fingerId))
                    {
                        newTouches.Add(fingerId);
                    }
                    currentTouchCount = 1;
                }

                bool eventStoped = true;

                if (anable2D)
                {
                    eventStoped = !touch2d(phase, touch, 0, fingerId, Input.mousePosition);
                }
                if (anable3D && eventStoped)
                {
                    touch3d(phase, touch, 0, fingerId, Input.mousePosition);
                }
            }

            foreach (int prevTouchId in lastTouches)
            {
                if (!newTouches.Contains(prevTouchId))
                {
                    GameObject startedObject = started[prevTouchId];
                    TouchData leaveData = new TouchData(prevTouchId);
                    if (startedObject != null)
                    {
                        SendTouchMessage(startedObject, ON_LEAVE, leaveData);

                        started[prevTouchId] = null;
                        this.overed[prevTouchId] = null;
                    }
                    if(anable2D)
                    {
                        Dispatch2DListener(prevTouchId, leaveData);
                    }
                    if(anable3D)
                    {
                        Dispatch3DListener(prevTouchId, leaveData);
                    }
                }
            }

            lastTouches = new HashSet<int>(newTouches);
        }
        void SendTouchMessage(GameObject target, String methodName, TouchData touchData)
        {
            currentTouchData = touchData;
            if (target.activeInHierarchy)
            {
                target.SendMessage(methodName, touchData, SendMessageOptions.DontRequireReceiver);
            }
            else //在未激活状态时,直接调用方法(因为 SendMessage 不会发送给未激活对象)
            {
                MonoBehaviour[] monis = target.GetComponents<MonoBehaviour>();
                foreach (MonoBehaviour moni in monis)
                {

                    Type objType = moni.GetType();

                    var method = GetMethodInfo(objType, methodName, methodFlags);
                    if (method != null)
                    {
                        method.Invoke(moni, method.GetParameters().Length == 0 ? null : new object[] { touchData });
                    }
                }
            }
            currentTouchData = null;
        }


        private MethodInfo GetMethodInfo(Type objType, String methodName, BindingFlags flags)
        {
            var method = objType.GetMethod(methodName, flags);
            if (objType != limitType && method == null)
            {
                objType = objType.BaseType;
                if (objType != null)
                {
                    return GetMethodInfo(objType, methodName, flags);
                }
            }
            return method;
        }

        public uint Add2DListener(Component destroyWith, Action<TouchData> callback, int touchId)
        {
            List<TouchListener> listenerList = listeners2d[touchId];

            TouchListener touchListener = new TouchListener(destroyWith, callback);
            listenerList.Add(touchListener);

            return touchListener.id;
        }

        public void Remove2DListener(int touchId, uint callbackId)
        {
            List<TouchListener> listenerList = listeners2d[touchId];

            for (int i = 0; i < listenerList.Count; i++)
            {
                if (listenerList[i].id == callbackId)
                {
                    listenerList.RemoveAt(i);
                    if (dispatchCount2D >= i)
                    {
                        dispatchCount2D--;
                    }
                    break;
                }
            }
        }




        public uint Add3DListener(Component destroyWith, Action<TouchData> callback, int touchId)
        {
            List<TouchListener> listenerList = listeners3d[touchId];

            TouchListener touchListener = new TouchListener(destroyWith, callback);
            listenerList.Add(touchListener);

            return touchListener.id;
        }

        public void Remove3DListener(int touchId, uint callbackId)
        {
            List<TouchListener> listenerList = listeners3d[touchId];

            for (int i = 0; i < listenerList.Count; i++)
            {
                if (listenerList[i].id == callbackId)
                {
                    listenerList.RemoveAt(i);
                    if (dispatchCount3D >= i)
                    {
                        dispatchCount3D--;
                    }
                    break;
                }
            }
        }

        int dispatchCount2D = 0;
        void Dispatch2DListener(int touchId, TouchData touchData)
        {
            List<TouchListener> listenerList = listeners2d[touchId];

            dispatchCount2D = 0;
            while (dispatchCount2D < listenerList.Count)
            {
                var listener = listenerList[dispatchCount2D];
                if (listener.destroyWithTarget && listener.target == null)
                {
                    listenerList.RemoveAt(dispatchCount2D);
                    dispatchCount2D--;
                }
                else
                {
                    listener.callback(touchData);
                }
                dispatchCount2D++;
            }
            dispatchCount2D = -1;
        }

        int dispatchCount3D = 0;
        void Dispatch3DListener(int touchId, TouchData touchData)
        {
            List<TouchListener> listenerList = listeners3d[touchId];

            dispatchCount3D = 0;
            while (dispatchCount3D < listenerList.Count)
            {
                var listener = listenerList[dispatchCount3D];
                if (listener.destroyWithTarget && listener.target == null)
                {
                    listenerList.RemoveAt(dispatchCount3D);
                    dispatchCount3D--;
                }
                else
                {
                    listener.callback(touchData);
                }
                dispatchCount3D++;
            }
            dispatchCount3D = -1;
        }

        bool touch3d(TouchPhase phase, Touch touch, int count, int fingerId, Vector2 position)
        {

            Ray ray = currentCamera.ScreenPointToRay(position);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                GameObject gameObject = hit.transform.gameObject;
                TouchData touchData = new TouchData(gameObject, hit.collider, phase, touch, position, fingerId, ray, hit);

                touchEvent(phase, fingerId, position, gameObject, touchData);
                Dispatch3DListener(fingerId, touchData);

                return true;
            }
            else
            {
                GameObject overgo = overed[fingerId];
                GameObject flygo = flyed[fingerId];

                TouchData touchData = new TouchData(null, null, phase, touch, position, fingerId, ray, hit);
                if (overgo != null)
                {
                    SendTouchMessage(overgo, ON_TOUCH_OUT, touchData);
                    overed[fingerId] = null;
                }
                if (flygo != null)
                {
                    SendTouchMessage(flygo, ON_HOVER_OUT, touchData);
                    flyed[fingerId] = null;
                }

                Dispatch3DListener(fingerId, touchData);
            }
            return false;
        }

        bool touch2d(TouchPhase phase, Touch touch, int count, int fingerId, Vector2 position)
        {
            var worldPosition = currentCamera.ScreenToWorldPoint(position);
            var worldPos2d = new Vector2(worldPosition.x, worldPosition.y);

            Ray ray = currentCamera.ScreenPointToRay(position);
            RaycastHit2D pickTarget = Physics2D.GetRayIntersection(ray);

            Collider2D part = pickTarget.collider;
            if (part != null)
            {
                GameObject gameObject = part.gameObject;
                TouchData touchData = new TouchData(gameObject, part, phase, touch, position, fingerId, worldPos2d);

                touchEvent(phase, fingerId, position, gameObject, touchData);
                Dispatch2DListener(fingerId, touchData);

                return true;
            }
            else
            {
                GameObject overgo = overed[fingerId];
                GameObject flygo = flyed[fingerId];

                TouchData touchData = new TouchData(null, part, phase, touch, position, fingerId, worldPos2d);
                if (overgo != null)
                {
                    SendTouchMessage(overgo, ON_TOUCH_OUT, touchData);
                    overed[fingerId] = null;
                }
                if (flygo != null)
                {
                    SendTouchMessage(flygo, ON_HOVER_OUT, touchData);
                    flyed[fingerId] = null;
                }

                Dispatch2DListener(fingerId, touchData);
            }
            return false;
        }

        void touchEvent(TouchPhase phase, int fingerId, Vector2 position, GameObject gameObject, TouchData touchData)
        {
            switch (phase)
            {
                case TouchPhase.Began:
                    {
                        started[fingerId] = gameObject;
                        overed[fingerId] = gameObject;
                        SendTouchMessage(gameObject, ON_TOUCH_BEGAN, touchData);


                        break;
                    }
                case TouchPhase.Ended:
                    {
                        GameObject target = started[fingerId];
                        if (target == gameObject)
                        {
                            SendTouchMessage(gameObject, ON_TOUCH_TAP, touchData);
                            SendTouchMessage(gameObject, ON_TOUCH_ENDED, touchData);
                            started[fingerId] = null;

                        }
                        else if (target != null)
                        {
                            SendTouchMessage(gameObject, ON_DROP_IN, touchData.CloneWithTransObject(target));
                            SendTouchMessage(target, ON_DROP_TO, touchData.CloneWithTransObject(gameObject, target));
                            SendTouchMessage(gameObject, ON_TOUCH_ENDED, touchData);

                        }
                        else
                        {
                            SendTouchMessage(gameObject, ON_TOUCH_ENDED, touchData);
                        }
                        overed[fingerId] = null;
                        break;
                    }
                case TouchPhase.Moved:
                    {
                        if (overed[fingerId] != gameObject)
                        {
                            if (overed[fingerId] != null)
                            {
                                SendTouchMessage(overed[fingerId], ON_TOUCH_OUT, touchData);
                            }
                            SendTouchMessage(gameObject, ON_TOUCH_OVER, touchData);
                        }

                        overed[fingerId] = gameObject;
                        SendTouchMessage(gameObject, ON_TOUCH_MOVED, touchData);


                        break;
                    }
                case TouchPhase.Stationary:
                    {
                        if (flyed[fingerId] != gameObject)
                        {
                            if (flyed[fingerId] != null)
                            {
                                SendTouchMessage(flyed[fingerId], ON_HOVER_OUT, touchData);
                            }
                            SendTouchMessage(gameObject, ON_HOVER_OVER, touchData);
                        }
                        flyed[fingerId] = gameObject;
                        SendTouchMessage(gameObject, ON_HOVER_MOVED, touchData);

                        break;
                    }
                case TouchPhase.Canceled:
                    {
                        SendTouchMessage(gameObject, ON_CANCEL, touchData);

                        break;
                    }
                default:
                    {

                        break;
                    }
            }
        }

    }




}
