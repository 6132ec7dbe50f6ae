using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All agent actions are based on this. This is also serializable,
/// which is useful for serializing agent state.
/// </summary>
[System.Serializable]
public class AbstractAction
{
    /// <summary>
    /// Set from outside; nothing in this class assigns it.
    /// </summary>
    public Task currentTask; //this is the task that is processing this action. 
    
    protected UnitController unit; //The unit performing the action.

    public AbstractAction(UnitController unit)
    {
        this.unit = unit;
    }

    public Action action;

    //Actions that this action can be combined with.
    public Action[] concurrentActions = new Action[0];

    /// <summary>
    /// Starts the action. Should return false if the action is not valid.
    /// </summary>
    /// <returns><c>true</c>, if start was possible, <c>false</c> otherwise.</returns>
    public virtual bool Start()
    {
        return true;
    }

    /// <summary>
    /// Stops the action. 
    /// </summary>
    public virtual void Stop()
    {
        
    }

    /// <summary>
    /// Processes the action. Called periodically.
    /// </summary>
    /// <returns><c>true</c>, if process was successful, <c>false</c> otherwise.</returns>
    public virtual bool Process()
    {
        return true;
    }

    /// <summary>
    /// Determines of this action can be started if given others are also running.
    /// </summary>
    /// <returns><c>true</c>, if start concurrently was allowed, <c>false</c> otherwise.</returns>
    /// <param name="others">Others.</param>
    public virtual bool CanStartConcurrently(List<AbstractAction> others)
    {
        // With an empty list this always returns true, so an action can start alone.
        for (int i = 0, c = others.Count; i < c; i++)
        {
            AbstractAction other = others[i];
            //return false if not in concurrent actions list
            if (Array.IndexOf(concurrentActions, other.action) == -1)
            {
                return false;
            }
        }
        return true;
    }

    // called when stat limits are hit, cancels moveaction but allows action to continue if its on the expcetion list
    public virtual bool CanBeInterrupted(Action reason)
    {
        // Knock-out and incapacitation always stop the action, whatever the exception list holds.
        if(reason == Action.KnockedOut || reason == Action.Incapacitated)
        {
            Stop();
            return true;
        }
        
        // With no exception list every reason interrupts; with one, only listed reasons let the
        // action keep running.
        if (concurrentActions.Length > 0)
        {
            //return false if not in exception list
            if (Array.IndexOf(concurrentActions, reason) == -1)
            {
                Stop();
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            Stop();
            return true;
        }
    }
    
    public virtual void OnAnimationBegin(AnimationData animData) {}
    public virtual void OnAnimationEnd(AnimationData animData) {}
    public virtual void OnAnimationLoop(AnimationData animData) {}

    public virtual void ProcessAnimationEvent(string eventName) {}

    /// <summary>
    /// Default lets any reason cancel the task; override to protect an action.
    /// </summary>
    public virtual bool CanCancelTask(Action reason)
    {
        return true;
    }
}
