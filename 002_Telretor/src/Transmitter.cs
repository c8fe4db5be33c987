/*
 * Base request handler whose Handle only logs. Subclasses override it to send a response.
 */
using UnityEngine;


public class Transmitter {

    public virtual void Handle(Http request, string fileName) {
        Debug.Log("Abstract Transmitter::Handle() call");
    }
}
