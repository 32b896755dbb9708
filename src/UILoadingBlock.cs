/*
 * Shows and hides a loading overlay through static calls on the one instance that Awake registers,
 * so Awake must run before any open. Opening sets the shared isShowing flag and starts a coroutine
 * that plays a show animation, waits until CloseLoadingBlock clears the flag, then plays the hide
 * animation and clears the cancel button's listeners.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UILoadingBlock : MonoBehaviour
{
    public static UILoadingBlock instance;

    [SerializeField] private UISimpleAnimator simpleAnimator;
    [SerializeField] private Button cancelButton;

    public static bool isShowing { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    public static void OpenLoadingBlock(UnityEngine.Events.UnityAction onCancel)
    {
        instance._OpenLoadingBlock(true, onCancel);
    }

    public static void OpenLoadingBlock()
    {
        instance._OpenLoadingBlock(false);
    }

    public void _OpenLoadingBlock(bool isShowCancel, UnityEngine.Events.UnityAction onCancel = null)
    {
        // An open while already showing is ignored, so the first caller's cancel action and
        // animation stay in effect.
        if (isShowing)
        {
            return;
        }

        if (isShowCancel)
        {
            cancelButton.onClick.AddListener(onCancel);
        }

        if (onCancel == null)
        {
            if (isShowCancel)
            {
                throw new System.NullReferenceException("No On Cancel Action");
            }
        }

        isShowing = true;

        StartCoroutine(StateDetect(isShowCancel));
    }

    public static void CloseLoadingBlock()
    {
        isShowing = false;
    }

    private IEnumerator StateDetect(bool isShowCancel)
    {
        if (isShowCancel)
        {
            yield return simpleAnimator.Play("ShowAll");
        }
        else
        {
            yield return simpleAnimator.Play("Show");
        }

        // Checks once per frame, so the hide begins on a frame after CloseLoadingBlock.
        while (isShowing)
        {
            yield return null;
        }

        if (isShowCancel)
        {
            yield return simpleAnimator.Play("HideAll");
        }
        else
        {
            yield return simpleAnimator.Play("Hide");
        }

        // Drops the cancel listener added on open, so the next open has only its own.
        cancelButton.onClick.RemoveAllListeners();
    }
}
