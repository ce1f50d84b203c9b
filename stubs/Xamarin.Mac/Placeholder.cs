namespace ObjCRuntime { }
