/*
 * A requirement whose completion is set by hand through markCompleted, with testDescription
 * appended to its description.
 */
using UnityEngine;
 
[AddComponentMenu("NTD/Requirements/Test")]
public class TestRequirement : Requirement
{
	public bool markCompleted;
	public string testDescription;

	public override bool IsCompleted()
	{
        return markCompleted;
	}

	public override string GetDescription()
	{
        return "Test requirement " + this.testDescription;
	}
}
