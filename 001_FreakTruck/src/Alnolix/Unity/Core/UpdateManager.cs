/*
 * Runs per-phase callbacks and enumerator-driven actions from one UpdateManager object that
 * survives scene loads. IUpdatable objects sit in five ordered lists (update, late update, fixed
 * update, late fixed update, end of frame). Each list is walked by a cursor that registration and
 * removal adjust, so entries added or removed during a pass do not push the cursor onto the wrong
 * object. Enumerators started with BeginAction are stepped by DoAction, and the value each step
 * yields chooses the list it resumes in: one of seven negative phase constants, a positive wait in
 * seconds, or by default the pass after Update. A yielded enumerator runs as a nested child of the
 * current one, and each Unity callback or driving coroutine walks its IUpdatable list together
 * with the action lists tied to that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Alnolix.Unity.Core {
    public class UpdateManager : MonoBehaviour {
        /// <summary>
        /// Set once Current has built the instance and filled its dispatch tables; Current tests
        /// this flag rather than the instance field.
        /// </summary>
        private static bool created;
        private static UpdateManager current;
        /// <summary>
        /// One running enumerator. A root action is what sits in a phase list. When its enumerator
        /// yields another enumerator, a child action is linked below it, and the root's nowAction
        /// points at the deepest link, which is what the next step advances.
        /// </summary>
        private class UpdateAction {
            /// <summary>
            /// Tying an action to a component makes it stop once that component is destroyed,
            /// because DoAction only steps it while component compares unequal to null.
            /// </summary>
            internal UpdateAction(Component component, IEnumerator enumerator) {
                this.component = component;
                this.enumerator = enumerator;
                fromComponent = true;
            }

            /// <summary>
            /// Unbound action: it runs until its enumerator ends or EndAction stops it.
            /// </summary>
            internal UpdateAction(IEnumerator enumerator) {
                this.enumerator = enumerator;
                fromComponent = false;
            }

            internal Component component;
            internal IEnumerator enumerator;
            internal bool fromComponent;

            /// <summary>
            /// Parent and child links form the chain of nested enumerators. When a child finishes,
            /// DoAction pops back to parentAction and resumes it in the same call.
            /// </summary>
            internal UpdateAction parentAction;
            internal UpdateAction childAction;
            /// <summary>
            /// Used on root actions: the deepest action in the chain, or null, meaning the root
            /// itself is the one advanced.
            /// </summary>
            internal UpdateAction nowAction;

            /// <summary>
            /// 0 means the action is in no phase list; otherwise it holds one of the phase
            /// constants below, written onto the root by the Add and Replace methods.
            /// </summary>
            internal float yieldType = 0f;
            /// <summary>
            /// Seconds left before the AfterUpdate pass steps this action again. Each AfterUpdate
            /// pass reduces it by Time.deltaTime; other phases ignore it.
            /// </summary>
            internal float waitTime;
        }
        /// <summary>
        /// Every enumerator that has completed a step and is still running, root or child, mapped
        /// to its action. It is used to reject a second BeginAction, to find the action for
        /// EndAction and to wait on an enumerator already running elsewhere.
        /// </summary>
        private Dictionary<IEnumerator, UpdateAction> actions = new Dictionary<IEnumerator, UpdateAction>();

        /// <summary>
        /// Each phase has a list, a Count kept equal to the list length so the loop can re-read it
        /// as the list shrinks or grows, and a Num cursor. The cursor is -1 once its loop has
        /// ended, and the Remove methods use it as the index of the action being stepped.
        /// </summary>
        private int beforeFixedCount = 0;
        private List<UpdateAction> beforeFixedActions = new List<UpdateAction>();
        private int beforeFixedNum = 0;
        /// <summary>
        /// Phase constants are negative so they cannot clash with a positive wait in seconds.
        /// Yielding one from an action's enumerator moves the action to that phase's list.
        /// </summary>
        public const float BeforeFixedUpdate = -1f;

        private int afterFixedCount = 0;
        private List<UpdateAction> afterFixedActions = new List<UpdateAction>();
        private int afterFixedNum = 0;
        public const float AfterFixedUpdate = -2f;

        private int afterLateFixedCount = 0;
        private List<UpdateAction> afterLateFixedActions = new List<UpdateAction>();
        private int afterLateFixedNum = 0;
        /// <summary>
        /// Stepped from the coroutine resumed by WaitForFixedUpdate, after the physics step.
        /// </summary>
        public const float AfterLateFixedUpdate = -3f;

        private int beforeUpdateCount = 0;
        private List<UpdateAction> beforeUpdateActions = new List<UpdateAction>();
        private int beforeUpdateNum = 0;
        public const float BeforeUpdate = -4f;

        private int afterUpdateCount = 0;
        private List<UpdateAction> afterUpdateActions = new List<UpdateAction>();
        private int afterUpdateNum = 0;
        /// <summary>
        /// AfterUpdate is also the default phase: null, zero, positive waits and any value that is
        /// neither convertible to float nor an enumerator all land in this list.
        /// </summary>
        public const float AfterUpdate = -5f;

        private int afterLateUpdateCount = 0;
        private List<UpdateAction> afterLateUpdateActions = new List<UpdateAction>();
        private int afterLateUpdateNum = 0;
        public const float AfterLateUpdate = -6f;

        private int afterEndOfFrameCount = 0;
        private List<UpdateAction> afterEndOfFrameActions = new List<UpdateAction>();
        private int afterEndOfFrameNum = 0;
        /// <summary>
        /// Stepped from the coroutine resumed by WaitForEndOfFrame.
        /// </summary>
        public const float AfterEndOfFrame = -7f;

        /// <summary>
        /// Maps each phase constant to the method that appends a root action to that phase's list.
        /// DoAction uses it both to test whether a yielded float is a phase and to move the action
        /// there.
        /// </summary>
        private Dictionary<float, Action<UpdateAction>> yieldInstructions =
            new Dictionary<float, Action<UpdateAction>>();

        /// <summary>
        /// Maps each phase constant to the method that puts one action in place of another in that
        /// phase's list. It is used when a yielded enumerator's own action is already scheduled.
        /// </summary>
        private Dictionary<float, Action<UpdateAction, UpdateAction>> yieldReplaces =
            new Dictionary<float, Action<UpdateAction, UpdateAction>>();

        /// <summary>
        /// Enumerators passed to BeginAction, mapped to their new action. DoAction removes an entry
        /// once its enumerator yields, and every phase loop clears the whole table at its end.
        /// </summary>
        private Dictionary<IEnumerator, UpdateAction> lastAdded = new Dictionary<IEnumerator, UpdateAction>();

        /// <summary>
        /// Creates the manager on first access, on a new GameObject kept across scene loads, and
        /// binds both dispatch tables to that instance's methods.
        /// </summary>
        public static UpdateManager Current {
            get {
                if (!created) {
                    GameObject obj = new GameObject("UpdateManager");
                    DontDestroyOnLoad(obj);
                    current = obj.AddComponent<UpdateManager>();
                    current.yieldInstructions = new Dictionary<float, Action<UpdateAction>> {
                        { BeforeFixedUpdate, current.AddBeforeFixedUpdate },
                        { AfterFixedUpdate, current.AddAfterFixedUpdate },
                        { AfterLateFixedUpdate, current.AddAfterLateFixedUpdate },
                        { BeforeUpdate, current.AddBeforeUpdate },
                        { AfterUpdate, current.AddAfterUpdate },
                        { AfterLateUpdate, current.AddAfterLateUpdate },
                        { AfterEndOfFrame, current.AddAfterEndOfFrame }
                    };
                    current.yieldReplaces = new Dictionary<float, Action<UpdateAction, UpdateAction>> {
                        { BeforeFixedUpdate, current.ReplaceBeforeFixedUpdate },
                        { AfterFixedUpdate, current.ReplaceAfterFixedUpdate },
                        { AfterLateFixedUpdate, current.ReplaceAfterLateFixedUpdate },
                        { BeforeUpdate, current.ReplaceBeforeUpdate },
                        { AfterUpdate, current.ReplaceAfterUpdate },
                        { AfterLateUpdate, current.ReplaceAfterLateUpdate },
                        { AfterEndOfFrame, current.ReplaceAfterEndOfFrame }
                    };
                    created = true;
                }

                return current;
            }
        }

        /// <summary>
        /// Steps each action in the before-fixed list once. DoAction returns true when the action
        /// moved to another phase, so the entry is removed here and the cursor stepped back. When
        /// the action finished, the remove callback has already done this through the shared
        /// cursor. Example: with three actions where the second moves away, index 1 is removed, the
        /// cursor goes 1 to 0 to 1, and the third action, now at index 1, is still stepped this
        /// pass.
        /// </summary>
        private void DoBeforeFixed() {
            beforeFixedNum = 0;
            while (beforeFixedNum < beforeFixedCount) {
                UpdateAction action = beforeFixedActions[beforeFixedNum];
                // The list holds root actions; the one actually advanced is the deepest nested
                // child, or the root when nothing is nested.
                UpdateAction nowAction = action.nowAction == null ? action : action.nowAction;
                if (DoAction(action, nowAction, RemoveBeforeFixed)) {
                    beforeFixedActions.RemoveAt(beforeFixedNum);
                    beforeFixedNum--;
                    beforeFixedCount--;
                }

                beforeFixedNum++;
            }

            // -1 marks the loop as idle. Clearing lastAdded drops the BeginAction entries still
            // waiting to be yielded, so the lastAdded path in DoAction only applies until the next
            // phase loop ends.
            beforeFixedNum = -1;
            lastAdded.Clear();
        }

        /// <summary>
        /// DoAction calls this when a root action in this list finishes. It removes the entry at
        /// the current cursor, so it only fits while DoBeforeFixed is iterating.
        /// </summary>
        private void RemoveBeforeFixed(UpdateAction action) {
            actions.Remove(action.enumerator);
            beforeFixedActions.RemoveAt(beforeFixedNum);
            beforeFixedNum--;
            beforeFixedCount--;
            action.yieldType = 0;
        }

        /// <summary>
        /// Same loop as DoBeforeFixed, for the list run at the end of FixedUpdate.
        /// </summary>
        private void DoAfterFixed() {
            afterFixedNum = 0;
            while (afterFixedNum < afterFixedCount) {
                UpdateAction action = afterFixedActions[afterFixedNum];
                UpdateAction nowAction = action.nowAction == null ? action : action.nowAction;
                if (DoAction(action, nowAction, RemoveAfterFixed)) {
                    afterFixedActions.RemoveAt(afterFixedNum);
                    afterFixedNum--;
                    afterFixedCount--;
                }

                afterFixedNum++;
            }

            afterFixedNum = -1;
            lastAdded.Clear();
        }

        private void RemoveAfterFixed(UpdateAction action) {
            actions.Remove(action.enumerator);
            afterFixedActions.RemoveAt(afterFixedNum);
            afterFixedNum--;
            afterFixedCount--;
            action.yieldType = 0;
        }

        /// <summary>
        /// Same loop, for the list run after the late fixed IUpdatable objects.
        /// </summary>
        private void DoAfterLateFixed() {
            afterLateFixedNum = 0;
            while (afterLateFixedNum < afterLateFixedCount) {
                UpdateAction action = afterLateFixedActions[afterLateFixedNum];
                UpdateAction nowAction = action.nowAction == null ? action : action.nowAction;
                if (DoAction(action, nowAction, RemoveAfterLateFixed)) {
                    afterLateFixedActions.RemoveAt(afterLateFixedNum);
                    afterLateFixedNum--;
                    afterLateFixedCount--;
                }

                afterLateFixedNum++;
            }

            afterLateFixedNum = -1;
            lastAdded.Clear();
        }

        private void RemoveAfterLateFixed(UpdateAction action) {
            actions.Remove(action.enumerator);
            afterLateFixedActions.RemoveAt(afterLateFixedNum);
            afterLateFixedNum--;
            afterLateFixedCount--;
            action.yieldType = 0;
        }

        /// <summary>
        /// Same loop, for the list run at the start of Update.
        /// </summary>
        private void DoBeforeUpdate() {
            beforeUpdateNum = 0;
            while (beforeUpdateNum < beforeUpdateCount) {
                UpdateAction action = beforeUpdateActions[beforeUpdateNum];
                UpdateAction nowAction = action.nowAction == null ? action : action.nowAction;
                if (DoAction(action, nowAction, RemoveBeforeUpdate)) {
                    beforeUpdateActions.RemoveAt(beforeUpdateNum);
                    beforeUpdateNum--;
                    beforeUpdateCount--;
                }

                beforeUpdateNum++;
            }

            beforeUpdateNum = -1;
            lastAdded.Clear();
        }

        private void RemoveBeforeUpdate(UpdateAction action) {
            actions.Remove(action.enumerator);
            beforeUpdateActions.RemoveAt(beforeUpdateNum);
            beforeUpdateNum--;
            beforeUpdateCount--;
            action.yieldType = 0;
        }

        /// <summary>
        /// Unlike the other phase loops, this one steps an action only after its wait has run out.
        /// </summary>
        private void DoAfterUpdate() {
            afterUpdateNum = 0;
            while (afterUpdateNum < afterUpdateCount) {
                UpdateAction action = afterUpdateActions[afterUpdateNum];
                UpdateAction nowAction = action.nowAction == null ? action : action.nowAction;
                // Example: after a yield of 0.5f with frames of 0.2 s, waitTime goes 0.3, then
                // 0.1, then -0.1 on the third pass, when the action runs. An action moved here
                // earlier in the same frame has that frame's delta subtracted right away.
                nowAction.waitTime -= Time.deltaTime;

                if (nowAction.waitTime <= 0) {
                    if (DoAction(action, nowAction, RemoveAfterUpdate)) {
                        afterUpdateActions.RemoveAt(afterUpdateNum);
                        afterUpdateNum--;
                        afterUpdateCount--;
                    }
                }

                afterUpdateNum++;
            }

            afterUpdateNum = -1;
            lastAdded.Clear();
        }

        private void RemoveAfterUpdate(UpdateAction action) {
            actions.Remove(action.enumerator);
            afterUpdateActions.RemoveAt(afterUpdateNum);
            afterUpdateNum--;
            afterUpdateCount--;
            action.yieldType = 0;
        }

        /// <summary>
        /// Same loop, for the list run at the end of LateUpdate.
        /// </summary>
        private void DoAfterLateUpdate() {
            afterLateUpdateNum = 0;
            while (afterLateUpdateNum < afterLateUpdateCount) {
                UpdateAction action = afterLateUpdateActions[afterLateUpdateNum];
                UpdateAction nowAction = action.nowAction == null ? action : action.nowAction;
                if (DoAction(action, nowAction, RemoveAfterLateUpdate)) {
                    afterLateUpdateActions.RemoveAt(afterLateUpdateNum);
                    afterLateUpdateNum--;
                    afterLateUpdateCount--;
                }

                afterLateUpdateNum++;
            }

            afterLateUpdateNum = -1;
            lastAdded.Clear();
        }

        private void RemoveAfterLateUpdate(UpdateAction action) {
            actions.Remove(action.enumerator);
            afterLateUpdateActions.RemoveAt(afterLateUpdateNum);
            afterLateUpdateNum--;
            afterLateUpdateCount--;
            action.yieldType = 0;
        }

        /// <summary>
        /// Same loop, for the list run after the end-of-frame IUpdatable objects.
        /// </summary>
        private void DoAfterEndOfFrame() {
            afterEndOfFrameNum = 0;
            while (afterEndOfFrameNum < afterEndOfFrameCount) {
                UpdateAction action = afterEndOfFrameActions[afterEndOfFrameNum];
                UpdateAction nowAction = action.nowAction == null ? action : action.nowAction;
                if (DoAction(action, nowAction, RemoveAfterEndOfFrame)) {
                    afterEndOfFrameActions.RemoveAt(afterEndOfFrameNum);
                    afterEndOfFrameNum--;
                    afterEndOfFrameCount--;
                }

                afterEndOfFrameNum++;
            }

            afterEndOfFrameNum = -1;
            lastAdded.Clear();
        }

        private void RemoveAfterEndOfFrame(UpdateAction action) {
            actions.Remove(action.enumerator);
            afterEndOfFrameActions.RemoveAt(afterEndOfFrameNum);
            afterEndOfFrameNum--;
            afterEndOfFrameCount--;
            action.yieldType = 0;
        }

        /// <summary>
        /// Appends and counts the root, then records the phase on it. Because the phase loops
        /// re-read the count, an action appended to the list being walked is stepped again later in
        /// the same pass.
        /// </summary>
        private void AddBeforeFixedUpdate(UpdateAction action) {
            beforeFixedActions.Add(action);
            beforeFixedCount++;
            action.yieldType = BeforeFixedUpdate;
        }

        /// <summary>
        /// Puts nextAction in lastAction's slot without changing the count and moves the phase mark
        /// from one to the other, so lastAction's yieldType becomes 0, meaning it is no longer
        /// scheduled.
        /// </summary>
        private void ReplaceBeforeFixedUpdate(UpdateAction nextAction, UpdateAction lastAction) {
            int index = beforeFixedActions.IndexOf(lastAction);
            beforeFixedActions[index] = nextAction;
            lastAction.yieldType = 0;
            nextAction.yieldType = BeforeFixedUpdate;
        }

        private void AddAfterFixedUpdate(UpdateAction action) {
            afterFixedActions.Add(action);
            afterFixedCount++;
            action.yieldType = AfterFixedUpdate;
        }

        private void ReplaceAfterFixedUpdate(UpdateAction nextAction, UpdateAction lastAction) {
            int index = afterFixedActions.IndexOf(lastAction);
            afterFixedActions[index] = nextAction;
            lastAction.yieldType = 0;
            nextAction.yieldType = AfterFixedUpdate;
        }

        private void AddAfterLateFixedUpdate(UpdateAction action) {
            afterLateFixedActions.Add(action);
            afterLateFixedCount++;
            action.yieldType = AfterLateFixedUpdate;
        }

        private void ReplaceAfterLateFixedUpdate(UpdateAction nextAction, UpdateAction lastAction) {
            int index = afterLateFixedActions.IndexOf(lastAction);
            afterLateFixedActions[index] = nextAction;
            lastAction.yieldType = 0;
            nextAction.yieldType = AfterLateFixedUpdate;
        }

        private void AddBeforeUpdate(UpdateAction action) {
            beforeUpdateActions.Add(action);
            beforeUpdateCount++;
            action.yieldType = BeforeUpdate;
        }

        private void ReplaceBeforeUpdate(UpdateAction nextAction, UpdateAction lastAction) {
            int index = beforeUpdateActions.IndexOf(lastAction);
            beforeUpdateActions[index] = nextAction;
            lastAction.yieldType = 0;
            nextAction.yieldType = BeforeUpdate;
        }

        /// <summary>
        /// Used both for the AfterUpdate constant and for every timed or default wait.
        /// </summary>
        private void AddAfterUpdate(UpdateAction action) {
            afterUpdateActions.Add(action);
            afterUpdateCount++;
            action.yieldType = AfterUpdate;
        }


        private void ReplaceAfterUpdate(UpdateAction nextAction, UpdateAction lastAction) {
            int index = afterUpdateActions.IndexOf(lastAction);
            afterUpdateActions[index] = nextAction;
            lastAction.yieldType = 0;
            nextAction.yieldType = AfterUpdate;
        }

        private void AddAfterLateUpdate(UpdateAction action) {
            afterLateUpdateActions.Add(action);
            afterLateUpdateCount++;
            action.yieldType = AfterLateUpdate;
        }

        private void ReplaceAfterLateUpdate(UpdateAction nextAction, UpdateAction lastAction) {
            int index = afterLateUpdateActions.IndexOf(lastAction);
            afterLateUpdateActions[index] = nextAction;
            lastAction.yieldType = 0;
            nextAction.yieldType = AfterLateUpdate;
        }

        private void AddAfterEndOfFrame(UpdateAction action) {
            afterEndOfFrameActions.Add(action);
            afterEndOfFrameCount++;
            action.yieldType = AfterEndOfFrame;
        }

        private void ReplaceAfterEndOfFrame(UpdateAction nextAction, UpdateAction lastAction) {
            int index = afterEndOfFrameActions.IndexOf(lastAction);
            afterEndOfFrameActions[index] = nextAction;
            lastAction.yieldType = 0;
            nextAction.yieldType = AfterEndOfFrame;
        }

        /// <summary>
        /// Advances nowAction, the deepest action under rootAction, by one step and files
        /// rootAction according to what it yielded. Returns true only when rootAction was appended
        /// to another phase list, telling the calling loop to remove its current entry. When the
        /// action finishes, it calls removeAction and returns false. Nested enumerators are started
        /// and popped by recursion inside the same call, so a chain of finishing or newly started
        /// enumerators all advance before it returns.
        /// </summary>
        private bool DoAction(UpdateAction rootAction, UpdateAction nowAction, Action<UpdateAction> removeAction) {
            bool isRun = false;
            // Neither link is stepped once its component compares equal to null, as a destroyed
            // Unity component does or as EndAction forces. That case counts as finished.
            if (!rootAction.fromComponent || rootAction.component != null) {
                if (!nowAction.fromComponent || nowAction.component != null) {
                    isRun = nowAction.enumerator.MoveNext();
                }
            }

            if (isRun) {
                // Registered on its first yielding step, so an enumerator that ends during its
                // first step never enters actions.
                if (!actions.ContainsKey(nowAction.enumerator)) {
                    actions.Add(nowAction.enumerator, nowAction);
                }

                // The begun enumerator has now yielded, so it leaves lastAdded; a later yield of
                // it goes through the actions lookup instead.
                lastAdded.Remove(nowAction.enumerator);
                object currentObject = nowAction.enumerator.Current;
                if (currentObject != null) {
                    try {
                        // Convert.ToSingle accepts numbers and other convertible values. Anything
                        // else throws and is handled in the catch block.
                        float yieldTime = Convert.ToSingle(currentObject);
                        // A phase constant moves the root to that phase unless it is already
                        // there; if it is, it keeps its slot and false is returned. Example: an
                        // action in the AfterUpdate list that yields -4f is appended to the
                        // BeforeUpdate list and removed from this one, so it next runs at the
                        // start of the next Update.
                        if (yieldInstructions.ContainsKey(yieldTime)) {
                            if (rootAction.yieldType != yieldTime) {
                                yieldInstructions[yieldTime].Invoke(rootAction);
                                return true;
                            }
                        } else if (yieldTime > 0) {
                            nowAction.waitTime = yieldTime;
                            if (rootAction.yieldType != AfterUpdate) {
                                yieldInstructions[AfterUpdate].Invoke(rootAction);
                                return true;
                            }
                        } else {
                            nowAction.waitTime = 0;
                            if (rootAction.yieldType != AfterUpdate) {
                                yieldInstructions[AfterUpdate].Invoke(rootAction);
                                return true;
                            }
                        }
                    } catch {
                        // A yielded enumerator becomes a child of nowAction.
                        if (currentObject is IEnumerator enumerator) {
                            UpdateAction childAction;
                            // The enumerator was passed to BeginAction and has not yielded since,
                            // so its own action may already sit in a phase list.
                            if (lastAdded.ContainsKey(enumerator)) {
                                childAction = lastAdded[enumerator];
                                lastAdded.Remove(enumerator);
                                // Linked unless the entry is nowAction itself.
                                if (childAction != nowAction) {
                                    nowAction.childAction = childAction;
                                    childAction.parentAction = nowAction;
                                    // The root now advances the deepest action of the child's
                                    // chain.
                                    rootAction.nowAction = childAction.nowAction == null
                                        ? childAction
                                        : childAction.nowAction;
                                    // yieldType 0 means the child is in no phase list, for example
                                    // because it ended in its first step. It is unlinked and the
                                    // parent continues at once.
                                    if (childAction.yieldType == 0) {
                                        nowAction.childAction = null;
                                        rootAction.nowAction = nowAction;
                                        return DoAction(rootAction, nowAction, removeAction);
                                    }
                                    // Otherwise the root takes the child's slot in that phase
                                    // list, so the whole chain resumes where the child was
                                    // scheduled. Returning false leaves the caller's list
                                    // untouched.
                                    if (yieldReplaces.ContainsKey(childAction.yieldType)) {
                                        yieldReplaces[childAction.yieldType].Invoke(rootAction, childAction);
                                    }
                                }

                                return false;
                            }
                            // The enumerator is already running under another action. Rather than
                            // stepping it a second time, the child is a WaitExist wrapper that
                            // follows that action's phase until it leaves its list.
                            if (actions.ContainsKey(enumerator)) {
                                // A child inherits nowAction's component, so it stops along with
                                // it.
                                if (nowAction.component != null) {
                                    childAction = new UpdateAction(nowAction.component,
                                        WaitExist(actions[enumerator]));
                                } else {
                                    childAction = new UpdateAction(WaitExist(actions[enumerator]));
                                }
                            } else if (nowAction.component != null) {
                                childAction = new UpdateAction(nowAction.component, enumerator);
                            } else {
                                childAction = new UpdateAction(enumerator);
                            }

                            nowAction.childAction = childAction;
                            childAction.parentAction = nowAction;
                            rootAction.nowAction = childAction;
                            // The new child runs its first step right away, within this call.
                            return DoAction(rootAction, rootAction.nowAction, removeAction);
                        }

                        // Any other object, such as a WaitForSeconds instance, is treated like
                        // null: the action resumes at the next AfterUpdate pass.
                        nowAction.waitTime = 0;
                        if (rootAction.yieldType != AfterUpdate) {
                            yieldInstructions[AfterUpdate].Invoke(rootAction);
                            return true;
                        }
                    }
                } else {
                    // A null yield waits one AfterUpdate pass.
                    nowAction.waitTime = 0;
                    if (rootAction.yieldType != AfterUpdate) {
                        yieldInstructions[AfterUpdate].Invoke(rootAction);
                        return true;
                    }
                }
            } else if (nowAction.parentAction != null) {
                actions.Remove(nowAction.enumerator);
                rootAction.nowAction = nowAction.parentAction;
                rootAction.nowAction.childAction = null;
                return DoAction(rootAction, rootAction.nowAction, removeAction);
            } else {
                removeAction.Invoke(rootAction);
            }

            return false;
        }

        /// <summary>
        /// Yields whatever the watched action is scheduled for, so the wrapper runs in the same
        /// phase or after the same remaining wait. It ends once the watched action's yieldType
        /// returns to 0.
        /// </summary>
        private IEnumerator WaitExist(UpdateAction action) {
            while (action.yieldType != 0) {
                if (action.yieldType != AfterUpdate) {
                    yield return action.yieldType;
                } else {
                    yield return action.waitTime;
                }
            }
        }

        /// <summary>
        /// removeAction for the first step run inside BeginAction. At that point the action is in
        /// no phase list, so only its actions entry needs removing.
        /// </summary>
        private void RemoveStartedAction(UpdateAction action) {
            actions.Remove(action.enumerator);
        }

        /// <summary>
        /// Stops a running enumerator by making it look bound to a destroyed component, so the next
        /// DoAction that reaches it treats it as finished. The wait of -1 lets an AfterUpdate
        /// countdown on this action pass its check at the next pass. Enumerators not in actions are
        /// ignored.
        /// </summary>
        public void EndAction(IEnumerator enumerator) {
            if (actions.ContainsKey(enumerator)) {
                UpdateAction startedAction = actions[enumerator];
                startedAction.fromComponent = true;
                startedAction.component = null;
                startedAction.waitTime = -1;
            }
        }

        /// <summary>
        /// Starts an enumerator tied to target. It runs up to its first yield before this returns,
        /// and that first yield decides its phase list. The same enumerator is returned so that an
        /// action can yield it and wait for it to finish.
        /// </summary>
        public IEnumerator BeginAction(Component target, IEnumerator enumerator) {
            if (actions.ContainsKey(enumerator)) {
                throw new ArgumentException("Action already begun!");
            }
            // An enumerator still in lastAdded, such as one that ended during its first step, is
            // also rejected until the next phase loop clears that table.
            if (lastAdded.ContainsKey(enumerator)) {
                throw new ArgumentException("Action already begun!");
            }
            // The comparison is Unity's, so a destroyed component is rejected as well.
            if (target == null) {
                throw new ArgumentException("Target component is null!");
            }

            UpdateAction action = new UpdateAction(target, enumerator);
            // Recorded before the first step so that, if the caller yields this enumerator,
            // DoAction can find the action already scheduled for it.
            lastAdded.Add(enumerator, action);
            DoAction(action, action, RemoveStartedAction);

            return enumerator;
        }

        public IEnumerator BeginAction(IEnumerator enumerator) {
            if (actions.ContainsKey(enumerator)) {
                throw new ArgumentException("Action already begun!");
            }
            if (lastAdded.ContainsKey(enumerator)) {
                throw new ArgumentException("Action already begun!");
            }

            UpdateAction action = new UpdateAction(enumerator);
            lastAdded.Add(enumerator, action);
            DoAction(action, action, RemoveStartedAction);

            return enumerator;
        }

        /// <summary>
        /// updateCount mirrors updateObjects.Count, and updateNum is the index Update is visiting,
        /// -1 after each pass. The other four IUpdatable lists follow the same scheme.
        /// </summary>
        private int updateCount = 0;
        private int updateNum = 0;
        private List<IUpdatable> updateObjects = new List<IUpdatable>();

        public bool UpdateRegistered(IUpdatable update) {
            return updateObjects.Contains(update);
        }

        /// <summary>
        /// Returns false for an object already listed. An object appended during Update is visited
        /// later in the same pass, because the loop re-reads updateCount.
        /// </summary>
        public bool RegisterUpdate(IUpdatable update) {
            if (updateObjects.Contains(update)) {
                return false;
            }

            if (IsNull(update)) {
                throw new Exception("Registered element is null!");
            }

            updateObjects.Add(update);
            updateCount++;
            return true;
        }

        /// <summary>
        /// Inserts at index, which List.Insert requires to lie within 0..Count. If the insert lands
        /// at or before the cursor, the cursor moves up with the shifted entry, so nothing is
        /// visited twice and the new object waits for the next pass. Example: with the cursor at 2,
        /// an insert at 1 moves the cursor to 3, still on the same object.
        /// </summary>
        public bool RegisterUpdate(IUpdatable update, int index) {
            if (updateObjects.Contains(update)) {
                return false;
            }

            updateObjects.Insert(index, update);
            updateCount++;
            if (updateNum >= index) {
                updateNum++;
            }

            return true;
        }

        /// <summary>
        /// Removing at or before the cursor moves the cursor back one, so the loop's increment
        /// lands on the entry that followed. Example: with the cursor at 2, removing index 2 sets
        /// it to 1, and the increment brings it to 2, which now holds the object formerly at 3.
        /// </summary>
        public void UnRegisterUpdate(IUpdatable update) {
            if (IsNull(update)) {
                return;
            }

            int index = updateObjects.IndexOf(update);
            if (index < 0) {
                return;
            }

            updateObjects.RemoveAt(index);
            updateCount--;
            if (updateNum >= index) {
                updateNum--;
            }
        }

        /// <summary>
        /// Drops an entry found equal to null at the cursor during Update; stepping the cursor back
        /// keeps the next entry from being skipped.
        /// </summary>
        private void NullObjectInUpdate() {
            updateObjects.RemoveAt(updateNum);
            updateCount--;
            updateNum--;
        }

        /// <summary>
        /// -1 parks the cursor so later inserts and removals leave it alone.
        /// </summary>
        private void ClearUpdateObjects() {
            updateNum = -1;
            updateObjects.Clear();
            updateCount = 0;
        }


        private int lateUpdateCount;
        private int lateUpdateNum;
        private readonly List<IUpdatable> lateUpdateObjects = new List<IUpdatable>();

        public bool LateUpdateRegistered(IUpdatable update) {
            return lateUpdateObjects.Contains(update);
        }

        /// <summary>
        /// Same as RegisterUpdate, without the null test.
        /// </summary>
        public bool RegisterLateUpdate(IUpdatable update) {
            if (lateUpdateObjects.Contains(update)) {
                return false;
            }

            lateUpdateObjects.Add(update);
            lateUpdateCount++;
            return true;
        }

        public bool RegisterLateUpdate(IUpdatable update, int index) {
            if (lateUpdateObjects.Contains(update)) {
                return false;
            }

            lateUpdateObjects.Insert(index, update);
            lateUpdateCount++;
            if (lateUpdateNum >= index) {
                lateUpdateNum++;
            }

            return true;
        }

        public void UnRegisterLateUpdate(IUpdatable update) {
            if (IsNull(update)) {
                return;
            }

            int index = lateUpdateObjects.IndexOf(update);
            if (index < 0) {
                return;
            }

            lateUpdateObjects.RemoveAt(index);
            lateUpdateCount--;
            if (lateUpdateNum >= index) {
                lateUpdateNum--;
            }
        }

        private void NullObjectInLateUpdate() {
            lateUpdateObjects.RemoveAt(lateUpdateNum);
            lateUpdateCount--;
            lateUpdateNum--;
        }

        private void ClearLateUpdateObjects() {
            lateUpdateNum = -1;
            lateUpdateObjects.Clear();
            lateUpdateCount = 0;
        }


        /// <summary>
        /// Cursor and count fields for the fixed and late fixed lists, kept in the same way as
        /// updateNum and updateCount.
        /// </summary>
        private int fixedUpdateCount;
        private int fixedUpdateNum;
        private int lateFixedUpdateCount;
        private int lateFixedUpdateNum;
        private readonly List<IUpdatable> fixedUpdateObjects = new List<IUpdatable>();

        public bool FixedUpdateRegistered(IUpdatable update) {
            return fixedUpdateObjects.Contains(update);
        }

        public bool RegisterFixedUpdate(IUpdatable update) {
            if (fixedUpdateObjects.Contains(update)) {
                return false;
            }

            fixedUpdateObjects.Add(update);
            fixedUpdateCount++;
            return true;
        }

        public bool RegisterFixedUpdate(IUpdatable update, int index) {
            if (fixedUpdateObjects.Contains(update)) {
                return false;
            }

            fixedUpdateObjects.Insert(index, update);
            fixedUpdateCount++;
            if (fixedUpdateNum >= index) {
                fixedUpdateNum++;
            }

            return true;
        }

        public void UnRegisterFixedUpdate(IUpdatable update) {
            if (IsNull(update)) {
                return;
            }

            int index = fixedUpdateObjects.IndexOf(update);
            if (index < 0) {
                return;
            }

            fixedUpdateObjects.RemoveAt(index);
            fixedUpdateCount--;
            if (fixedUpdateNum >= index) {
                fixedUpdateNum--;
            }
        }

        private void NullObjectInFixedUpdate() {
            fixedUpdateObjects.RemoveAt(fixedUpdateNum);
            fixedUpdateCount--;
            fixedUpdateNum--;
        }

        private void ClearFixedUpdateObjects() {
            fixedUpdateNum = -1;
            fixedUpdateObjects.Clear();
            fixedUpdateCount = 0;
        }


        private readonly List<IUpdatable> lateFixedUpdateObjects = new List<IUpdatable>();

        public bool LateFixedUpdateRegistered(IUpdatable update) {
            return lateFixedUpdateObjects.Contains(update);
        }

        public bool RegisterLateFixedUpdate(IUpdatable update) {
            if (lateFixedUpdateObjects.Contains(update)) {
                return false;
            }

            lateFixedUpdateObjects.Add(update);
            lateFixedUpdateCount++;
            return true;
        }

        public bool RegisterLateFixedUpdate(IUpdatable update, int index) {
            if (lateFixedUpdateObjects.Contains(update)) {
                return false;
            }

            lateFixedUpdateObjects.Insert(index, update);
            lateFixedUpdateCount++;
            if (lateFixedUpdateNum >= index) {
                lateFixedUpdateNum++;
            }

            return true;
        }

        public void UnRegisterLateFixedUpdate(IUpdatable update) {
            if (IsNull(update)) {
                return;
            }

            int index = lateFixedUpdateObjects.IndexOf(update);
            if (index < 0) {
                return;
            }

            lateFixedUpdateObjects.RemoveAt(index);
            lateFixedUpdateCount--;
            if (lateFixedUpdateNum >= index) {
                lateFixedUpdateNum--;
            }
        }

        private void NullObjectInLateFixedUpdate() {
            lateFixedUpdateObjects.RemoveAt(lateFixedUpdateNum);
            lateFixedUpdateCount--;
            lateFixedUpdateNum--;
        }

        private void ClearLateFixedUpdateObjects() {
            lateFixedUpdateNum = -1;
            lateFixedUpdateObjects.Clear();
            lateFixedUpdateCount = 0;
        }


        private readonly List<IUpdatable> endOfFrameObjects = new List<IUpdatable>();


        public bool EndOfFrameRegistered(IUpdatable update) {
            return endOfFrameObjects.Contains(update);
        }

        /// <summary>
        /// Appends to the end-of-frame list; endOfFrameCount and endOfFrameNum are declared further
        /// down.
        /// </summary>
        public bool RegisterEndOfFrame(IUpdatable update) {
            if (endOfFrameObjects.Contains(update)) {
                return false;
            }

            endOfFrameObjects.Add(update);
            endOfFrameCount++;
            return true;
        }

        public bool RegisterEndOfFrame(IUpdatable update, int index) {
            if (endOfFrameObjects.Contains(update)) {
                return false;
            }

            endOfFrameObjects.Insert(index, update);
            endOfFrameCount++;
            if (endOfFrameNum >= index) {
                endOfFrameNum++;
            }

            return true;
        }

        public void UnRegisterEndOfFrame(IUpdatable update) {
            if (IsNull(update)) {
                return;
            }

            int index = endOfFrameObjects.IndexOf(update);
            if (index < 0) {
                return;
            }

            endOfFrameObjects.RemoveAt(index);
            endOfFrameCount--;
            if (endOfFrameNum >= index) {
                endOfFrameNum--;
            }
        }

        private void NullObjectInEndOfFrame() {
            endOfFrameObjects.RemoveAt(endOfFrameNum);
            endOfFrameCount--;
            endOfFrameNum--;
        }

        private void ClearEndOfFrameObjects() {
            endOfFrameNum = -1;
            endOfFrameObjects.Clear();
            endOfFrameCount = 0;
        }


        private int endOfFrameCount;
        private int endOfFrameNum;

        /// <summary>
        /// Calls Equals(null) on the object, so a destroyed UnityEngine.Object, whose Equals
        /// reports equality with null, counts as null. A reference that is itself null throws
        /// inside this call.
        /// </summary>
        public bool IsNull(IUpdatable aObj) {
            return aObj.Equals(null);
        }

        /// <summary>
        /// Starts the two coroutines that drive the phases with no MonoBehaviour message of their
        /// own. Each runs one cycle immediately, then one after every wait.
        /// </summary>
        private void Start() {
            StartCoroutine(RunLateFixedUpdate());
            StartCoroutine(RunEndOfFrameUpdate());
        }

        /// <summary>
        /// Physics-step order: before-fixed actions, enabled fixed-update objects, then after-fixed
        /// actions.
        /// </summary>
        private void FixedUpdate() {
            DoBeforeFixed();
            fixedUpdateNum = 0;
            while (fixedUpdateNum < fixedUpdateCount) {
                IUpdatable currentObject = fixedUpdateObjects[fixedUpdateNum];
                // Entries that have come to equal null are removed as the loop meets them.
                if (IsNull(currentObject)) {
                    NullObjectInFixedUpdate();
                } else if (currentObject.FixedUpdateEnable) {
                    currentObject.OnFixedUpdate();
                }

                fixedUpdateNum++;
            }

            fixedUpdateNum = -1;
            DoAfterFixed();
        }

        /// <summary>
        /// Each cycle after the first runs once WaitForFixedUpdate resumes, after the physics step
        /// that follows FixedUpdate.
        /// </summary>
        private IEnumerator RunLateFixedUpdate() {
            while (true) {
                LateFixedUpdateCycle();
                yield return new WaitForFixedUpdate();
            }
        }

        private void LateFixedUpdateCycle() {
            lateFixedUpdateNum = 0;
            while (lateFixedUpdateNum < lateFixedUpdateCount) {
                IUpdatable currentObject = lateFixedUpdateObjects[lateFixedUpdateNum];
                if (IsNull(currentObject)) {
                    NullObjectInLateFixedUpdate();
                } else if (currentObject.LateFixedUpdateEnable) {
                    currentObject.OnLateFixedUpdate();
                }

                lateFixedUpdateNum++;
            }

            lateFixedUpdateNum = -1;
            DoAfterLateFixed();
        }

        /// <summary>
        /// Frame order: before-update actions, enabled update objects, then after-update actions,
        /// including the timed waits.
        /// </summary>
        private void Update() {
            DoBeforeUpdate();
            updateNum = 0;
            while (updateNum < updateCount) {
                IUpdatable currentObject = updateObjects[updateNum];
                if (IsNull(currentObject)) {
                    NullObjectInUpdate();
                } else if (currentObject.UpdateEnable) {
                    currentObject.OnUpdate();
                }

                updateNum++;
            }

            updateNum = -1;
            DoAfterUpdate();
        }

        /// <summary>
        /// There is no before-list here: enabled late-update objects run, then after-late-update
        /// actions.
        /// </summary>
        private void LateUpdate() {
            lateUpdateNum = 0;
            while (lateUpdateNum < lateUpdateCount) {
                IUpdatable currentObject = lateUpdateObjects[lateUpdateNum];
                if (IsNull(currentObject)) {
                    NullObjectInLateUpdate();
                } else if (currentObject.LateUpdateEnable) {
                    currentObject.OnLateUpdate();
                }

                lateUpdateNum++;
            }

            lateUpdateNum = -1;
            DoAfterLateUpdate();
        }

        /// <summary>
        /// Each cycle after the first runs once WaitForEndOfFrame resumes, after the frame has been
        /// rendered.
        /// </summary>
        private IEnumerator RunEndOfFrameUpdate() {
            while (true) {
                EndOfFrameUpdateCycle();
                yield return new WaitForEndOfFrame();
            }
        }

        private void EndOfFrameUpdateCycle() {
            endOfFrameNum = 0;
            while (endOfFrameNum < endOfFrameCount) {
                IUpdatable currentObject = endOfFrameObjects[endOfFrameNum];
                if (IsNull(currentObject)) {
                    NullObjectInEndOfFrame();
                } else if (currentObject.EndOfFrameEnable) {
                    currentObject.OnEndOfFrame();
                }

                endOfFrameNum++;
            }

            endOfFrameNum = -1;
            DoAfterEndOfFrame();
        }

        /// <summary>
        /// Empties the five IUpdatable lists, parks each cursor at -1 and clears the static
        /// instance reference.
        /// </summary>
        private void OnDestroy() {
            ClearUpdateObjects();
            ClearLateUpdateObjects();
            ClearFixedUpdateObjects();
            ClearLateFixedUpdateObjects();
            ClearEndOfFrameObjects();
            current = null;
        }
    }
}
