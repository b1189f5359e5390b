#!/bin/bash
# Starts Calmebex as start.sh does, then builds and runs the tests against it.
set -e
cd "$(dirname "$0")"
./start.sh
dotnet test tests
