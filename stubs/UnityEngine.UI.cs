// Stand-in for Unity's UI, events and event system (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// the widgets keep their state and call their listeners; nothing is drawn.
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        /// <summary>
        /// Starts black here, while Unity's Graphic colour starts white.
        /// </summary>
        public Color color = Color.black;
        float from = 1, to = 1, start, duration;

        /// <summary>
        /// A property of this stub only: it moves in a straight line over Time.time, even when
        /// ignoreTimeScale is true. Unity's Text has no such member, and its CrossFadeAlpha fades
        /// the CanvasRenderer instead.
        /// </summary>
        public float alpha => Time.time >= start + duration ? to : from + (to - from) * (Time.time - start) / duration;

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            from = this.alpha;
            to = alpha;
            start = Time.time;
            this.duration = duration;
        }
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();

        internal override Component Copy()
        {
            var copy = (Button)base.Copy();
            copy.onClick = new UnityEvent();
            return copy;
        }
    }

    public class Toggle : Component
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Component
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        public void Select()
        {
            foreach (var handler in gameObject.Components<ISelectHandler>()) handler.OnSelect(new BaseEventData());
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }

    public class UnityEvent<T0, T1, T2>
    {
        UnityAction<T0, T1, T2> calls;
        public void AddListener(UnityAction<T0, T1, T2> call) => calls += call;
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => calls?.Invoke(arg0, arg1, arg2);
    }
}

namespace UnityEngine.EventSystems
{
    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public class BaseEventData { }
}
