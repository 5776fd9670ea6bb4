/*
 * Keeps a queue of request holders in a linked list and dequeues from the front. AtFirst puts a
 * holder ahead of the others only when the head's state differs from its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class RequestHolder{

	public object _payload;
	public string _url;
	/// <summary>
	/// AtFirst compares this against the state of the head.
	/// </summary>
	public int _currState;

	public RequestHolder() {}

	public RequestHolder(object payload, string url, int currState){
		_payload = payload;
		_url = url;
		_currState = currState;
	}
}

public class RequestsManager {

	private LinkedList<RequestHolder> requestsQueue;

	public RequestsManager() {
		requestsQueue = new LinkedList<RequestHolder>();
	}

	public void AtFirst(RequestHolder reqHolder){

		if(requestsQueue.Count>0){
			// A holder with the same state as the head goes to the back instead, so it never jumps
			// ahead of a holder sharing its state.
			if(requestsQueue.First.Value._currState!=reqHolder._currState)
				requestsQueue.AddFirst(reqHolder);
			else
				requestsQueue.AddLast(reqHolder);
		}else
			requestsQueue.AddLast(reqHolder);
	}

	public void EnQueue(RequestHolder reqHolder){
		
		if(requestsQueue.Count>0){
			// Both branches append, so EnQueue always adds at the tail.
			if(requestsQueue.Last.Value._currState!=reqHolder._currState)
				requestsQueue.AddLast(reqHolder);
			else
				requestsQueue.AddLast(reqHolder);
		}else
			requestsQueue.AddLast(reqHolder);
	}

	public RequestHolder DeQueue() {

		if(requestsQueue.Count>0){
			RequestHolder result = requestsQueue.First.Value;
			requestsQueue.RemoveFirst ();

			return result;
		}

		// An empty queue gives null instead of throwing.
		return null;
	}


}
