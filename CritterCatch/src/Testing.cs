/*
 * Declares an empty class named Testing with no members.
 */
using UnityEngine;
using CritterCatch.Managers;
using Spellbook.Cloud.Library;

public class Testing
{
  
}
