#!/usr/bin/env bash
# Builds the program, runs it under Mono as the README starts it on folders written here, and
# checks the summaries that land in them. Ends with "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
dotnet build src -c Release -nologo -v q || exit 1
passed=0 failed=0 errors=""

# count LINE FILE: how many lines of FILE are exactly LINE
count() { grep -Fxc -- "$1" "$2"; }
expect() { # expect WHAT WANTED GOT
  [ "$2" = "$3" ] || errors="$errors\n  $1: wanted $2, got $3"
}
start() { MONO_IOMAP=all mono src/bin/Release/net48/SqlLogReader.exe "$1"; }
finish() { # finish TEST
  if [ -z "$errors" ]; then passed=$((passed + 1)); echo "ok $1"
  else failed=$((failed + 1)); printf "FAIL %s$errors\n" "$1"; fi
  errors=""
}

test_sp_summary() {
  local d; d=$(mktemp -d); mkdir "$d/v1.2"
  printf '%s\n' "first dbo.skip Missing in Target" "dbo.p1 Missing in Target" "noise" \
    "dbo.p2 New in Source" "  after new" "dbo.p3 same" "noise" \
    "t1" "t2" "t3" "t4" "t5" "t6" "t7" "t8" "t9" > "$d/sp.Sales.Result.txt"
  cp "$d/sp.Sales.Result.txt" "$d/v1.2/SpCompare.Hr.Result.txt"
  start "$d"; start "$d"
  local s="$d/SpCompare_summary.txt"
  expect "files found once" 1 "$(count "Archivos encontrados sp*result.txt: 2" "$s")"
  expect "names" 2 "$(grep -cxE 'Base de datos  - Resumen : (Sales|Hr)' "$s")"
  expect "first line" 0 "$(grep -c skip "$s")"
  expect "missing in target" 1 "$(count "Sales - dbo.p1 Missing in Target" "$s")"
  expect "new in source" 1 "$(count "Hr - dbo.p2 New in Source" "$s")"
  expect "after new" 1 "$(count "Hr -   after new" "$s")"
  expect "up to dbo. and no noise" 0 "$(grep -cE 'p3|noise' "$s")"
  expect "last nine" 2 "$(count "t1" "$s")"
  rm -rf "$d"; finish sp_summary
}

test_metadata_summary() {
  local d; d=$(mktemp -d); mkdir "$d/juan.perez"
  printf '%s\n' "first line fails" "Table1 OK" "Table2 Warning" "Table3 failed" "Column x ok" \
    "-----------------------------------------" "Total: 4" "Table9 ok" > "$d/juan.perez/Metadata.Sales.Result.txt"
  printf '%s\n' "first" "Table5 failed" > "$d/METADATA.Hr.Result.txt"
  start "$d"; start "$d"
  local s="$d/MetadataCompare_summary.txt"
  expect "files found once" 1 "$(count "Archivos encontrados Metadata*.Result.txt: 2" "$s")"
  expect "any case" 1 "$(count "Hr - Table5 failed" "$s")"
  expect "name" 1 "$(count "Base de datos  - Resumen : Sales" "$s")"
  expect "first line" 0 "$(grep -c first "$s")"
  expect "ok and warning skipped" 0 "$(grep -cE 'Table1|Table2|Column' "$s")"
  expect "failing item" 1 "$(count "Sales - Table3 failed" "$s")"
  expect "from the dashes on" 1 "$(grep -A2 -- '^-----' "$s" | tr '\n' '|' | grep -c '^-*|Total: 4|Table9 ok|$')"
  rm -rf "$d"; finish metadata_summary
}

test_sp_summary
test_metadata_summary
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
