/*
 * Client-side A/B testing helpers built on a CMSManager. They fetch running tests for QA, queue
 * allocation commands and parse allocations out of a version string. GetTestsForQA starts
 * GetTestsForQACoroutine on the service's parent; the coroutine runs a GetAbTestsCommand, keeps
 * only running tests and passes an ABTestsInfo to the callback. The manager's optional delegates
 * supply the registration date and new-player flag when they are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorviNex.Linq;
using com.torvinex.cms.model;

public class CMSABTesting
{
    private CMSManager cmsManager;

    public CMSABTesting(CMSManager cmsManager)
    {
        this.cmsManager = cmsManager;
    }

    /// <summary>
    /// Parent must be a MonoBehaviour to run the coroutine; the cast throws otherwise. The callback
    /// gets null when the server gives no answer.
    /// </summary>
    public void GetTestsForQA(System.Action<ABTestsInfo> callback)
    {
        ((UnityEngine.MonoBehaviour)cmsManager.cmsService.Parent).StartCoroutine(GetTestsForQACoroutine(callback));
    }

    public void AllocateForQA(List<ABTestUserAllocation> allocations)
    {
        // The command is queued rather than executed here. The list is copied to an array at this
        // point, so later changes to the caller's list are not sent.
        cmsManager.cmsService.Queue(new AllocateAbTestsCommand(allocations.ToArray()));
    }

    public IEnumerator GetTestsForQACoroutine(System.Action<ABTestsInfo> callback)
    {
        GetAbTestsCommand getAbTestsCommand = new GetAbTestsCommand();
        if (cmsManager.GetPlayerRegistrationDate != null)
        {
            getAbTestsCommand.PlayerRegistrationDate = cmsManager.GetPlayerRegistrationDate();
        }

        yield return cmsManager.cmsService.ExecuteCoroutine(getAbTestsCommand);
        if (getAbTestsCommand.response == null)
        {
            callback(null);
            yield break;
        }
        List<ABTest> abTests = getAbTestsCommand.response.abTests.Where(test => test.state == ABTestState.ABTestRunning).ToList();
        // IsNewUser comes from the manager's IsNewPlayer delegate when it is set, and from the
        // server's newUser flag otherwise. Existing allocations are not filtered by state.
        callback(new ABTestsInfo { abTests = abTests, existingAllocations = getAbTestsCommand.response.userAllocations.ToList(), IsNewUser = cmsManager.IsNewPlayer != null ? cmsManager.IsNewPlayer() : getAbTestsCommand.response.newUser});
    }


    public List<ABTestUserAllocation> GetAllocations(string version)
    {
        // Text after the first '+' is read as semicolon-separated id=variant pairs:
        // "1.2+t1=a;t2=b" yields (t1,a) and (t2,b). Empty parts and parts without exactly one '='
        // are dropped. No '+' or a trailing '+' gives an empty list.
        int i = version.IndexOf('+');
        if (i != -1 && i + 1 < version.Length)
        {
            string[] variants = version.Substring(i + 1).Split(';');
            return variants
                .Where(variantPart => variantPart.Length > 0)
                .Select(variantPart => variantPart.Split('='))
                .Where(variantSplitArray => variantSplitArray.Length == 2)
                .Select(variantSplitArray => new ABTestUserAllocation { abTestId = variantSplitArray[0], variantId = variantSplitArray[1] })
                .ToList();
        }
        return new List<ABTestUserAllocation>();
    }

    public class ABTestsInfo
    {
        public List<ABTestUserAllocation> existingAllocations;
        public List<ABTest> abTests;
        public bool IsNewUser;
    }
}
