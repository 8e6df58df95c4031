using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace SmartFrame.Basic
{
	/// <summary>
	/// A generic memento implementaion.  Mementos are simple containers for state information. 
	/// </summary>
	/// <typeparam name="T">The type of the state object being stored in this memento</typeparam> 
	[DebuggerDisplay("{Description != null ? Description : \"No Description\"}")]
	public class Memento<T> : IMemento<T>, IDisposable
	{
		private T state;
		

		public T State
		{
			get { return state; }
			// Every state passed in is deep-copied, so later changes to the caller's object do not
			// alter the stored snapshot.
			private set { state = SerialisationUtil.CreateDeepCopy(value); }
		}

		public string Description { get; set; }

		public Memento(T state)
		{
			this.State = state;
		}

		/// <summary>
		/// A null memento leaves State at default(T) instead of throwing.
		/// </summary>
		public Memento(IMemento<T> memento)
		{
			if (memento != null)
			{
				this.State = memento.State; 
			}
		}
		
		public virtual void Dispose()
		{
			// Only the deep copy owned by this memento is disposed, never the caller's original
			// object.
			if (State != null && State is IDisposable)
			{
				(State as IDisposable).Dispose();
			}

			Description = null;
			state = default(T);
		}
	}


    /// <summary>
	/// The caretaker class is resonsible for storing and providing all necessary methods to manipulate undo and redo stacks.
	/// </summary>
	/// <typeparam name="T">The type of the state to be recorded / undone</typeparam>
	/// <remarks>
	/// This class can manage multiple operations at a time
	/// </remarks>
	public class Caretaker<T> : IDisposable
	{
		private IMemento<T> CurrentState { get; set; }
		private IMemento<T> OriginalState { get; set; }
		/// <summary>
		/// Both stacks are created with the default size and resized by MaxSteps in the
		/// constructor.
		/// </summary>
		private SizedStack<IMemento<T>> UndoStack { get; set; } = new SizedStack<IMemento<T>>(DefaultMaxSteps);
		private SizedStack<IMemento<T>> RedoStack { get; set; } = new SizedStack<IMemento<T>>( DefaultMaxSteps );


		/// <summary>
		/// The number of available undo steps
		/// </summary>
		public int UndoCount { get { return UndoStack.Count(); } }

		/// <summary>
		/// The number of available redo steps
		/// </summary>
		public int RedoCount { get { return RedoStack.Count(); } }

		/// <summary>
		/// Provides possabillity to get or set the auto saving steps
		/// </summary>
		/// <remarks>
		/// The value should be between 1 and 'int.max'
		/// </remarks>
		public int MaxSteps
		{
			get { return maxSteps; }
			set
			{
				if (value < 1)
					throw new ArgumentOutOfRangeException("Value must be at least 1");

				// Both stacks are resized together so undo and redo always keep the same limit.
				lock (stackLock)
				{
					UndoStack.Size = value;
					RedoStack.Size = value;
					this.maxSteps = value;
				}
			}
		}

        /// <summary>
        /// The next undo description - this can be useful to display what the next undo operation is about
        /// </summary>
        public string UndoDescription { get { return UndoCount > 0 ? UndoStack.Peek().Description : null; } }

        /// <summary>
        /// The next redo description - this can be useful to display what the next redo operation is about
        /// </summary>
        public string RedoDescription { get { return RedoCount > 0 ? RedoStack.Peek().Description : null; } }

        /// <summary>
        /// Get the descriptions of all available undo steps
        /// </summary>
        public ObservableList<string> UndoDescriptionAll { get { return GetDescriptions(UndoStack); } }

        /// <summary>
        /// Get the descriptions of all available redo steps
        /// </summary>
        public ObservableList<string> RedoDescriptionAll { get { return GetDescriptions(RedoStack); } }

        /// <summary>
		/// Get the originator
		/// </summary>
		public IOriginator<T> Originator { get; private set; }

		/// <summary>
		/// Initiates the Caretaker
		/// </summary>
		/// <param name="originator">The originator for this caretaker</param>
		public Caretaker(IOriginator<T> originator) : this(originator, Caretaker<T>.DefaultMaxSteps)
		{ }

		/// <summary>
		/// Initiates the Caretaker in limited mode
		/// </summary>
		/// <param name="originator">The originator for this caretaker</param>
		/// <param name="maxSteps">Amount of maximum steps</param>
		/// <exception cref="System.ArgumentOutOfRangeException">For 'MaxSteps' invalid ranges</exception>
		public Caretaker(IOriginator<T> originator, int maxSteps)
		{
			this.Originator = originator;
			// Setting through the property validates the value, so a maxSteps below 1 throws from
			// the constructor.
			this.MaxSteps = maxSteps;
		}

        /// <summary>
        /// The default count of steps for undo & redo
        /// </summary>
		public static readonly int DefaultMaxSteps = 10;

        private int maxSteps = DefaultMaxSteps; //< Contains the maxmimum count of steps.
        
        private object stackLock = new object();

        /// <summary>
        /// Undo the last operation
        /// </summary>
        public void Undo()
		{
			UndoMultiple(1);
		}

		/// <summary>
		/// Redo the last operation
		/// </summary>
		public void Redo()
		{
			RedoMultiple(1);
		}

        /// <summary>
        /// Undo multiple operations
        /// </summary>
        /// <param name="steps">The number of steps to undo</param>
        public void UndoMultiple(int steps)
        {
            Debug.Assert(steps >= 0);

            DoMultiple(UndoStack, RedoStack, steps);
        }

        /// <summary>
        /// Redo multiple operations
        /// </summary>
        /// <param name="steps">The number of steps to redo</param>
        public void RedoMultiple(int steps)
        {
            Debug.Assert(steps >= 0);

            DoMultiple(RedoStack, UndoStack, steps);
        }

        /// <summary>
        /// Performs undo or redo operations
        /// </summary>
        /// <param name="source">The source stack to pull undo/redo information from</param>
        /// <param name="target">The target stack to put the information onto to be able to reverse the event (i.e. undo->redo)</param>
        /// <param name="steps">Amount of steps to be processed</param>
		private void DoMultiple(SizedStack<IMemento<T>> source, SizedStack<IMemento<T>> target, int steps)
        {
            // Does nothing when there are too few stored steps or when Reset has never been
            // called, since CurrentState is only set there or by Commit.
            if (Originator == null || steps < 1 || source.Count < steps || CurrentState == null)
                return;

            lock (stackLock)
            {
                // Gets the additional memento for go-back actions requiring multiple steps
                List<IMemento<T>> mementos = new List<IMemento<T>>();
                // Pops all but the last requested step first; for 3 steps, two mementos are set
                // aside and the third is the one restored.
                for (int i = 1; i < steps; i++)
                {
                    mementos.Add(source.Pop());
                }

                IMemento<T> previousMemento = source.Pop();

                // Save our current position to be able to go back to it if it is required
                CurrentState = Originator.CreateMemento(previousMemento);

                // Go back to previous known position
                IMemento<T> currentMemento = Originator.SetState(previousMemento);

                // The originator must return a memento of the state it replaced; without it the
                // step could not be reversed, so this throws.
                if (currentMemento == null)
                {
                    Debug.Assert(false, "Originator did not return previous state at SetState");
                    throw new UndoRedoException("Originator did not return previous state at SetState");
                }

                // Store current position's memento for potential reasons (or maybe later you'll want to update the memento anyway)
                currentMemento.Description = previousMemento.Description;
                target.Push(currentMemento);

                // Restore additional mementos for go-back steps (vice versa to set the correct info on the last one)
                IMemento<T> last = currentMemento;
                // Descriptions are passed along one place while moving the skipped mementos, so
                // each entry on the target stack keeps the label of the action it reverses.
                foreach (var memento in mementos)
                {
                    string desc = last.Description;
                    last.Description = memento.Description;
                    memento.Description = desc;

                    last = memento;
                    target.Push(memento);
                }
            }
        }

		/// <summary>
		/// Will store the current  state as the first element in the UndoStack.
        /// This does only make sense if the current state in time and the stored memento state will have changed between the new state and the one before.
		/// </summary>
		/// <param name="description">A description for the operation performed on the current state</param>
		/// <remarks>
		/// This should only be performed after an operation has been done that is to be reversible.
		/// </remarks>
		public void Commit(string description)
		{
			// Commit is ignored until Reset has set an initial CurrentState.
			if (Originator == null || CurrentState == null)
				return;

			lock (stackLock)
			{
				// The new snapshot is taken before CurrentState is pushed, so it reflects the
				// state after the committed operation.
				IMemento<T> newState = Originator.CreateMemento();

				// A new commit starts a new branch, so all redo steps are discarded and disposed.
				ClearStack(RedoStack);

				CurrentState.Description = description;
				// Push returns the entry dropped from a full stack, or null, and that entry is
				// disposed below unless it is OriginalState.
				var dropped = UndoStack.Push(CurrentState);

				// We have one issue here regarding disposing the return value of Push: If this is the first 
				// time Commit is being called and the undo stack is full, the method will return the 'CurrentState'. 
				// That instance is also held by 'OriginalState'. Rollback() would then not work as expected.
				// I'm going to use object reference comparison here to see if OriginalState is same as the return value 
				// and dispose the object only if it is different.
				if (dropped != null && OriginalState != dropped)
					dropped.Dispose();

				CurrentState = newState;
			}
		}

		/// <summary>
		/// Will reset the stacks to nothing and store the current value as its intial one
		/// </summary>
		public void Reset()
		{
			if (Originator == null)
				return;

			lock (stackLock)
			{
				ClearStacks();

				if (CurrentState != null)
					CurrentState.Dispose();

				CurrentState = Originator.CreateMemento();
				// OriginalState and CurrentState share one instance here; Rollback compares them
				// by reference to tell whether anything was committed.
				OriginalState = CurrentState;
			}
		}

		/// <summary>
		/// Will roll back all of the steps introduced by commmit and reset all values to its initial state
		/// </summary>
		/// <remarks>
		/// This disposes the current state and rolls back to the original state as it was stored at the last call of Reset. All further information will get lost!
		/// </remarks>
		public void Rollback()
		{
			// Reference comparison: when nothing has been committed since Reset there is nothing
			// to roll back.
			if (OriginalState != CurrentState)
			{
				ClearStacks();
				CurrentState.Dispose();
				// A fresh copy of OriginalState is applied so the originator never holds the
				// instance kept here as the rollback target.
				Originator.SetState(Originator.CreateMemento(OriginalState));
				CurrentState = OriginalState;
				CurrentState.Description = string.Empty;
			}
		}


		private void ClearStacks()
		{
			lock(stackLock)
			{
				ClearStack(RedoStack);
				ClearStack(UndoStack);
			}
		}

        private void ClearStack(SizedStack<IMemento<T>> stack)
        {
            if (stack == null)
                return;

            lock (stackLock)
            {
                foreach (IMemento<T> memento in stack)
                {
                    // We have one issue here regarding disposing the iMemento: If the user called 'Commit' as first call, this means that the 
                    // 'CurrentState' object is equal to the return value of Push called in Commit itself and 'OriginalState' holds the same reference as well. 
                    // This said, clearing the Undo stack would otherwise also dispose 'OriginalState' for it would still be in the stack until 
                    // the call of 'stack.Clear'. Another operation then would then fail because of the disposed memento instance.
                    // I'm going to use object reference comparison here to see if OriginalState is same as the return value 
                    // and dispose the object only if it is different.
                    if (OriginalState != memento)
                        memento.Dispose();
                }

                // Clear runs after the loop because changing the stack during foreach would break
                // enumeration.
                stack.Clear();
            }
        }        

        /// <summary>
        /// Get a list of available descriptions
        /// </summary>
        /// <param name="stack">the stack to copy the descriptions from</param>
        /// <returns>The observable list of descriptions</returns>
        private ObservableList<string> GetDescriptions(SizedStack<IMemento<T>> stack)
        {
            return new ObservableList<string>(stack.Select((a) => { return a.Description; }));
        }
        
		/// <summary>
		/// Deletes all internal data
		/// </summary>
		public void Dispose()
		{
			ClearStacks();

			// When no commit happened, CurrentState and OriginalState are the same instance, so
			// Dispose may be called twice on it.
			if (CurrentState != null)
				CurrentState.Dispose();

			if (OriginalState != null)
				OriginalState.Dispose();

			CurrentState = null;
			OriginalState = null;
			Originator = null;
		}
	}


    /// <summary>
    /// Specialized EventArgs class for undo/redo actions
    /// </summary>
    [DebuggerDisplay("{Command} - {Description}")]
    public class UndoRedoEventArgs : EventArgs
    {
        /// <summary>
        /// The available commands for which the event was raised
        /// </summary>
        public enum UndoRedoCommands
        {
            UNDO,

            UNDO_MULTIPLE,

            REDO,

            REDO_MULTIPLE,

            COMMIT,

            RESET,

            ROLLBACK,

            // Commands the TMEM configurator raises that change no history.
            No, Remove, Ignore, StateUpdate,

        }

        /// <summary>
        /// The command to tell what undo/redo action caused the issue
        /// </summary>
        public UndoRedoCommands Command { get; private set; }

        /// <summary>
        /// A description of the action
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The amount of steps taken when doing multiple undo/redo events
        /// </summary>
        public int Steps { get; private set; }


        /// <summary>
        /// Steps is -1 when the command does not involve a step count.
        /// </summary>
        public UndoRedoEventArgs(UndoRedoCommands command) : this(command, null, -1) { }

        public UndoRedoEventArgs(UndoRedoCommands command, string description) : this(command, description, -1) { }

        public UndoRedoEventArgs(UndoRedoCommands command, int steps) : this(command, null, steps) { }
        
        public UndoRedoEventArgs(UndoRedoCommands command, string description, int steps)
        {
            this.Command = command;
            this.Description = description;
            this.Steps = steps;
        }
    }


    /// <summary>
    /// This class is an undo/redo specific exception class to differ undo/redo problems from any compiler build-in exceptions
    /// </summary>
    public class UndoRedoException : Exception
    {
        public UndoRedoException(string message) : base(message) { }
    }
}
