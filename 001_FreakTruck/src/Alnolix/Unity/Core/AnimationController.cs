using System;
using UnityEngine;

namespace Alnolix.Unity.Core
{
    /// <summary>
    /// Plays Animator states by hand: the Animator is disabled and stepped with explicit Update
    /// calls from UpdateManager callbacks. All playback state lives in one serialized object, so it
    /// is kept when the component is serialized.
    /// </summary>
    public class AnimationController : BaseObject
    {
        [Serializable]
        protected class AnimatorIgnorParams
        {
            public Animator unityAnimator;

            /// <summary>
            /// State name passed to Animator.Play on layer 0.
            /// </summary>
            public string animation;
            /// <summary>
            /// Position in 0..1; time always equals length * normalizedTime after a seek.
            /// </summary>
            public float normalizedTime;

            public float time;

            /// <summary>
            /// Time at which the Animator was last stepped; time - lastTime is the pending delta,
            /// applied once it reaches frameLength.
            /// </summary>
            public float lastTime;
            /// <summary>
            /// 0 means unknown: it is read from the current state of layer 0 at the next seek or
            /// play.
            /// </summary>
            public float length;
            public float speed = 1f;
            /// <summary>
            /// Smallest pending delta that steps the Animator, and the step of
            /// GoToNextFrame/GoToPrevFrame. With 0.01 the Animator is stepped at most 100 times per
            /// animation second.
            /// </summary>
            public float frameLength = 0.01f;
            public bool isPlaying;
            public bool isPaused;
            public bool isLoop;
            public bool animatePhysics;
            public bool ignoreTimeScale;
            public AnimatorIgnorParams() { }

            public AnimatorIgnorParams(AnimatorIgnorParams source)
            {
                unityAnimator = source.unityAnimator;
                animation = source.animation;
                normalizedTime = source.normalizedTime;
                time = source.time;
                lastTime = source.lastTime;
                length = source.length;
                isPlaying = source.isPlaying;
                isPaused = source.isPaused;
                isLoop = source.isLoop;
                speed = source.speed;
                frameLength = source.frameLength;
                animatePhysics = source.animatePhysics;
            }
        }

        /// <summary>
        /// Lets SetNormalizedTime initialise the controller before Awake; Awake then skips it.
        /// </summary>
        bool isInitiated;

        [SerializeField, HideInInspector]
        AnimatorIgnorParams animatorIgnorParams = new AnimatorIgnorParams();

        public delegate void AnimationEvent(AnimationController controller);
        public AnimationEvent AnimationCompleted;

        /// <summary>
        /// The ends are detected at 0.0001 and 0.9999 rather than 0 and 1, so a sample landing just
        /// short of an end still counts as finished.
        /// </summary>
        const float minNormalizedTime = 0.0001f;
        const float maxNormalizedTime = 0.9999f;

        protected override void Awake()
        {
            base.Awake();

            if (!isInitiated)
                InitController(true);
        }

        /// <summary>
        /// With startIfPlaying false the caller applies the position itself, so it is not applied
        /// twice.
        /// </summary>
        void InitController(bool startIfPlaying)
        {
            // Set first so the SetNormalizedTime call below does not re-enter initialisation.
            isInitiated = true;

            // Отключаем всю анимационную логику аниматора
            animatorIgnorParams.unityAnimator.enabled = false;

            // Если анимация запущена
            if (animatorIgnorParams.isPlaying)
            {
                // Регистрируем контроллер на обновление в правильной фазе
                if (animatorIgnorParams.animatePhysics)
                    UpdateManager.Current.RegisterFixedUpdate(this);
                else
                    UpdateManager.Current.RegisterUpdate(this);

                // Применяем текущую анимацию и точку на ней
                if (startIfPlaying)
                    SetNormalizedTime(animatorIgnorParams.animation, animatorIgnorParams.normalizedTime);
            }

            // Pausing clears the update flags but keeps the registration.
            fixedUpdateEnable = updateEnable = !animatorIgnorParams.isPaused;
        }

        public string AnimationName { get { return animatorIgnorParams.animation; } }
        public float NormalizedTime { get { return animatorIgnorParams.normalizedTime; } }
        public float Time { get { return animatorIgnorParams.time; } }
        public float Speed { get { return animatorIgnorParams.speed; } set { animatorIgnorParams.speed = value; } }
        public float FrameLength { get { return animatorIgnorParams.frameLength; } set { animatorIgnorParams.frameLength = value; } }

        /// <summary>
        /// Chooses the FixedUpdate or Update phase for playback.
        /// </summary>
        public bool AnimatePhysics
        {
            get { return animatorIgnorParams.animatePhysics; }
            set
            {
                // Early return keeps registrations balanced; registering twice in one phase is
                // avoided.
                if (animatorIgnorParams.animatePhysics == value) return;

                // Если анимация запущена
                if (IsPlaying)
                {
                    // Пере регистрируем контроллер для правильной фазы обновления
                    if (animatorIgnorParams.animatePhysics)
                        UpdateManager.Current.UnRegisterFixedUpdate(this);
                    else
                        UpdateManager.Current.UnRegisterUpdate(this);
                }

                // Assigned only after unregistering, because the phase to unregister from is
                // chosen from the old value.
                animatorIgnorParams.animatePhysics = value;
                if (!IsPlaying) return;

                // Регистрируем контроллер на обновление в правильной фазе
                if (animatorIgnorParams.animatePhysics)
                    UpdateManager.Current.RegisterFixedUpdate(this);
                else
                    UpdateManager.Current.RegisterUpdate(this);
            }
        }

        public bool IgnoreTimeScale { get { return animatorIgnorParams.ignoreTimeScale; } set { animatorIgnorParams.ignoreTimeScale = value; } }

        public bool IsPlaying
        {
            get { return animatorIgnorParams.isPlaying; }
            set
            {
                // Early return keeps Register/UnRegister calls paired.
                if (animatorIgnorParams.isPlaying == value) return;
                // Assigned before the branch; UpdateAnimator sets this to false from inside its
                // own update when playback ends.
                animatorIgnorParams.isPlaying = value;

                // Если контроллер запущен
                if (value)
                {
                    // Переключаемся на текущию анимацию
                    ApplyNormalizedTime();

                    // Если длина анимации неизвестна
                    if (animatorIgnorParams.length == 0)
                    {
                        // Получаем её длину
                        AnimatorStateInfo currentInfo = animatorIgnorParams.unityAnimator.GetCurrentAnimatorStateInfo(0);
                        // Read after ApplyNormalizedTime, so the current state is already the
                        // requested animation.
                        animatorIgnorParams.length = currentInfo.length;
                        // Resynced so the first update does not apply a stale delta.
                        animatorIgnorParams.lastTime = animatorIgnorParams.time;
                    }

                    // Регистрируем контроллер на обновление в правильной фазе
                    if (animatorIgnorParams.animatePhysics)
                        UpdateManager.Current.RegisterFixedUpdate(this);
                    else
                        UpdateManager.Current.RegisterUpdate(this);
                }
                // Если контроллер выключен
                else
                {
                    // Разрегистрируем контроллер
                    if (animatorIgnorParams.animatePhysics)
                        UpdateManager.Current.UnRegisterFixedUpdate(this);
                    else
                        UpdateManager.Current.UnRegisterUpdate(this);
                }
            }
        }

        public bool IsPaused
        {
            get { return animatorIgnorParams.isPaused; }
            set
            {
                if (animatorIgnorParams.isPaused == value) return;
                animatorIgnorParams.isPaused = value;

                // Выставляем анимацию в актуальную точку
                ApplyNormalizedTime();

                // The pose is reapplied above so it matches normalizedTime whichever way pausing
                // changes.
                fixedUpdateEnable = updateEnable = !animatorIgnorParams.isPaused;
            }
        }
        public bool UpdateEnable { get { return updateEnable; } }

        public bool IsLoop { get { return animatorIgnorParams.isLoop; } set { animatorIgnorParams.isLoop = value; } }

        public float Length { get { return animatorIgnorParams.length; } }

        /// <summary>
        /// Переход к следующему кадру
        /// </summary>
        public void GoToNextFrame() { SetTime(Time + animatorIgnorParams.frameLength); }

        /// <summary>
        /// Переход к преведущему кадру
        /// </summary>
        public void GoToPrevFrame() { SetTime(Time - animatorIgnorParams.frameLength); }

        /// <summary>
        /// Переходит к точке анимации в секундах
        /// </summary>
        /// <param name="time">Точка анимации в секундах</param>
        public void SetTime(float time) { SetNormalizedTime(time / animatorIgnorParams.length); }

        /// <summary>
        /// Переходит к точке анимации в секундах
        /// </summary>
        /// <param name="animName">Имя клипа анимации</param>
        /// <param name="time">Точка анимации в секундах</param>
        public void SetTime(string animName, float time)
        {
            // A different animation is first seeked to its start, so its own length is read
            // before the division in SetTime.
            if (animatorIgnorParams.animation != animName)
                SetNormalizedTime(animName, 0);
            animatorIgnorParams.animation = animName;
            SetTime(time);
        }

        /// <summary>
        /// Переходит к точке анимации с точностью до 0.01% в 0..1
        /// </summary>
        /// <param name="normalizedTime">Точка анимации в 0..1 диапазоне от начала до конца анимации</param>
        public void SetNormalizedTime(float normalizedTime)
        {
            if (!isInitiated)
                InitController(false);

            // The upper bound is 0.9999, not 1: 1.5 becomes 0.9999 and -0.2 becomes 0.
            animatorIgnorParams.normalizedTime = Mathf.Clamp(normalizedTime, 0, maxNormalizedTime);

            // Применяем анимацию в новой точке
            ApplyChangeAnimation();

            // Если длина анимации неизвестна
            if (animatorIgnorParams.length == 0)
            {
                // Получаем её длину
                AnimatorStateInfo currentInfo = animatorIgnorParams.unityAnimator.GetCurrentAnimatorStateInfo(0);
                // Read after ApplyChangeAnimation, so the current state is the new animation.
                animatorIgnorParams.length = currentInfo.length;
            }

            // Обновляем время анимации
            animatorIgnorParams.time = animatorIgnorParams.length * animatorIgnorParams.normalizedTime;
            // lastTime is synced so a seek is never counted as a pending playback delta.
            animatorIgnorParams.lastTime = animatorIgnorParams.time;
        }

        /// <summary>
        /// Переходит к точке анимации с точностью до 0.01% в 0..1
        /// </summary>
        /// <param name="animName">Имя клипа анимации</param>
        /// <param name="normalizedTime">Точка анимации в 0..1 диапазоне от начала до конца анимации</param>
        public void SetNormalizedTime(string animName, float normalizedTime)
        {
            if (animatorIgnorParams.animation != animName)
            {
                animatorIgnorParams.animation = animName;
                // Length is cleared on a change of animation so that it is re-read for the new
                // one.
                animatorIgnorParams.length = 0;
            }

            // Устанавливаем точку анимации
            SetNormalizedTime(normalizedTime);
        }

        /// <summary>
        /// Starts 0.01 normalized away from the target and steps back and forth so the Animator
        /// evaluates the change. inTime is 1% of the stored length, matching the 0.01 normalized
        /// offset: length 2 s gives inTime 0.02 s, and the three updates net +0.02 s from the
        /// Play point.
        /// </summary>
        void ApplyChangeAnimation()
        {
            float inTime = animatorIgnorParams.length * 0.01f;
            // для того что бы вызвать изменение анимации
            if (animatorIgnorParams.normalizedTime >= 0.01f)
            {
                animatorIgnorParams.unityAnimator.Play(animatorIgnorParams.animation, 0, animatorIgnorParams.normalizedTime - 0.01f);
                animatorIgnorParams.unityAnimator.Update(inTime);
                animatorIgnorParams.unityAnimator.Update(-inTime);
                animatorIgnorParams.unityAnimator.Update(inTime);
            }
            else
            {
                // Below 0.01, subtracting would give a negative start, so this branch starts 0.01
                // ahead and nets -inTime instead.
                animatorIgnorParams.unityAnimator.Play(animatorIgnorParams.animation, 0, animatorIgnorParams.normalizedTime + 0.01f);
                animatorIgnorParams.unityAnimator.Update(-inTime);
                animatorIgnorParams.unityAnimator.Update(inTime);
                animatorIgnorParams.unityAnimator.Update(-inTime);
            }
        }

        void ApplyNormalizedTime()
        {
            // Update(0) evaluates the pose at exactly normalizedTime without advancing it.
            animatorIgnorParams.unityAnimator.Play(animatorIgnorParams.animation, 0, animatorIgnorParams.normalizedTime);
            animatorIgnorParams.unityAnimator.Update(0);
        }

        /// <summary>
        /// ignoreTimeScale selects unscaled delta time, so playback continues when Time.timeScale
        /// is 0.
        /// </summary>
        public override void OnUpdate() { UpdateAnimator(animatorIgnorParams.ignoreTimeScale ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime); }
        public override void OnFixedUpdate() { UpdateAnimator(animatorIgnorParams.ignoreTimeScale ? UnityEngine.Time.fixedUnscaledDeltaTime : UnityEngine.Time.fixedDeltaTime); }

        /// <summary>
        /// Обновляет аниматор при интегрировании во внешний контроллер
        /// </summary>
        /// <param name="updateDeltaTime">Кол-во секунд реального времени с прошлого обновления</param>
        public void UpdateAnimator(float updateDeltaTime)
        {
            // Высчитываем обновлённую длину обновления с прошлого кадра с учётом скорости
            float delta = updateDeltaTime * animatorIgnorParams.speed;

            // Обновляем текущую дату анимации
            animatorIgnorParams.time += delta;

            // Обновляем текущую нормализованную точку анимации
            animatorIgnorParams.normalizedTime = animatorIgnorParams.time / animatorIgnorParams.length;

            // Если анимация играется вперёд
            if (animatorIgnorParams.speed > 0)
            {
                // Выставляем очень точную длину обновления, если нужно
                delta = animatorIgnorParams.time - animatorIgnorParams.lastTime;

                // Если дошли до конца анимации
                if (animatorIgnorParams.normalizedTime >= maxNormalizedTime)
                {
                    // Если есть повтор в анимации
                    if (animatorIgnorParams.isLoop)
                    {
                        // Оставляем остаток выхода за пределы в для последующих кадров
                        animatorIgnorParams.time -= animatorIgnorParams.length;

                        // Если длина обновления достаточная
                        if (delta >= animatorIgnorParams.frameLength)
                        {
                            // Применяем анимацию
                            delta = animatorIgnorParams.time - animatorIgnorParams.lastTime;
                            // After a wrap the delta is recomputed from the wrapped time and is
                            // negative, rewinding the Animator: length 2, lastTime 1.98, time 2.01
                            // wraps to 0.01, giving Update(-1.97). AnimationCompleted fires on
                            // every wrap as well as on a stop.
                            animatorIgnorParams.lastTime = animatorIgnorParams.time;
                            animatorIgnorParams.unityAnimator.Update(delta);
                        }
                    }
                    // Если повтор анимации запрещён
                    else
                    {
                        // Фиксируем анимацию в конце
                        animatorIgnorParams.normalizedTime = maxNormalizedTime;
                        // Pinned at 0.9999 and applied with Update(0), so the last pose is exact
                        // rather than overshot.
                        ApplyNormalizedTime();
                        // This unregisters from the current phase while still inside its update.
                        IsPlaying = false;
                    }

                    // Вызываем событие завершения анимации
                    if(AnimationCompleted != null)
                        AnimationCompleted(this);
                }
                else if (delta >= animatorIgnorParams.frameLength || delta <= -animatorIgnorParams.frameLength)
                {
                    // Применяем анимацию
                    animatorIgnorParams.lastTime = animatorIgnorParams.time;
                    // Delta can be negative here when the rewind after a wrap was deferred because
                    // the pre-wrap delta was below frameLength.
                    animatorIgnorParams.unityAnimator.Update(delta);
                }
            }
            // Если анимация играется назад
            else if (animatorIgnorParams.speed < 0)
            {
                // Выставляем очень точную длину обновления, если нужно
                delta = animatorIgnorParams.time - animatorIgnorParams.lastTime;

                // Если дошли до начала анимации
                if (animatorIgnorParams.normalizedTime <= minNormalizedTime)
                {
                    // Если есть повтор в анимации
                    if (animatorIgnorParams.isLoop)
                    {
                        // Оставляем остаток выхода за пределы в для последующих кадров
                        animatorIgnorParams.time += animatorIgnorParams.length;

                        // Если длина обновления достаточная
                        if (delta >= animatorIgnorParams.frameLength)
                        {
                            // Применяем анимацию в обратном порядке
                            delta = animatorIgnorParams.time - animatorIgnorParams.lastTime;
                            animatorIgnorParams.lastTime = animatorIgnorParams.time;
                            animatorIgnorParams.unityAnimator.Update(delta);
                        }
                    }
                    // Если повтор анимации запрещён
                    else
                    {
                        // Фиксируем анимацию в начале
                        animatorIgnorParams.normalizedTime = minNormalizedTime;
                        // Pinned at 0.0001 rather than 0, matching the lower detection bound.
                        ApplyNormalizedTime();
                        IsPlaying = false;
                    }

                    // Вызываем событие завершения анимации
                    if (AnimationCompleted != null)
                        AnimationCompleted(this);
                }
                else if (delta >= animatorIgnorParams.frameLength || delta <= -animatorIgnorParams.frameLength)
                {
                    // Применяем анимацию в обратном порядке
                    animatorIgnorParams.lastTime = animatorIgnorParams.time;
                    // After a backward wrap, the jump of about one length shows up here as a
                    // positive delta on a later update.
                    animatorIgnorParams.unityAnimator.Update(delta);
                }
            }
        }
    }
}
