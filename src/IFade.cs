/*
 * Declares one readable and writable float Range property for implementers.
 */
using UnityEngine;

public interface IFade
{
    float Range { get; set; }
}
