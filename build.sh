#!/usr/bin/env bash
# Builds every project into bin/ (./build.sh), and with "test" runs every test (./build.sh test).
set -euo pipefail
cd "$(dirname "$0")"

dotnet build DAVupDoc.sln -nologo -v quiet -clp:ErrorsOnly
bash stubs/AccessOdbc/build.sh "$PWD/bin"
rm -f bin/DAVupDoc.mdb
sqlite3 bin/DAVupDoc.mdb < 002_DAVupDoc/src/DAVupDoc/DAVupDoc.sql

if [ "${1:-}" = "test" ]; then
	# The tests get their own application data folder, so they neither see nor touch the user's.
	export XDG_CONFIG_HOME
	XDG_CONFIG_HOME=$(mktemp -d)
	export ODBCSYSINI="$PWD/bin"
	status=0
	xvfb-run -a mono bin/xunit.console.exe bin/*.Tests.dll -xml bin/TestResults.xml || status=$?
	passed=$(grep -o '<assembly [^>]*' bin/TestResults.xml | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*' | paste -sd+ - | bc)
	failed=$(grep -o '<assembly [^>]*' bin/TestResults.xml | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*' | paste -sd+ - | bc)
	echo "Tests: ${passed:-0} passed, ${failed:-0} failed"
	exit "$status"
fi
